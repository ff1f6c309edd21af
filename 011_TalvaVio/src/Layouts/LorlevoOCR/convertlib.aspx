<%@ Page Language="C#" Inherits="TalvaVio.Layouts.LorlevoOCR.convertlib, TalvaVio" %>
<!DOCTYPE html>
<html>
<head><title>Convert library</title><script type="text/javascript" src="lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<p>All documents of the library are queued for conversion to searchable PDF.</p>
<div id="divBtnOk" runat="server"></div>
<input type="hidden" id="fldClose" runat="server" />
<input type="hidden" id="tbLanguage" runat="server" />
</form>
<script type="text/javascript">ws_action("fldClose");</script>
</body>
</html>
