<%@ Page Language="C#" Inherits="TalvaVio.Layouts.LorlevoOCR.ocrconfigdelete, TalvaVio" %>
<!DOCTYPE html>
<html>
<head><title>Delete library OCR settings</title><script type="text/javascript" src="lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<p><asp:Label ID="lblDel" runat="server" Text="Delete the OCR settings of the library " /></p>
<asp:Button ID="bOk" runat="server" Text="OK" OnClick="bOk_Click" />
<input type="button" value="Cancel" onclick="history.back()" />
<input type="hidden" id="tbAction" runat="server" />
<input type="hidden" id="tbBackURL" runat="server" />
</form>
<script type="text/javascript">ws_action("tbAction", "tbBackURL");</script>
</body>
</html>
