<%@ Page Language="C#" Inherits="TalvaVio.Layouts.LorlevoOCR.ocrconfigedit, TalvaVio" %>
<%@ Register TagPrefix="Lorlevo" TagName="EditConfig" Src="~/_controltemplates/15/TalvaVio/ucEditConfig.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Library OCR settings</title><script type="text/javascript" src="lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<Lorlevo:EditConfig ID="ucConfig1" runat="server" />
<input type="hidden" id="tbBackURL" runat="server" />
</form>
<script type="text/javascript">ws_action("ucConfig1_tbAction", "tbBackURL");</script>
</body>
</html>
