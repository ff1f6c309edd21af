<%@ Page Language="C#" Inherits="TalvaVio.Layouts.LorlevoOCR.ocrlangedit, TalvaVio" %>
<!DOCTYPE html>
<html>
<head><title>Default OCR settings</title><script type="text/javascript" src="lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>OCR language</td><td><asp:DropDownList ID="cbLang" runat="server" /></td></tr>
<tr><td>Second OCR language</td><td><asp:DropDownList ID="cbLang2" runat="server" /></td></tr>
<tr><td><asp:RadioButton ID="rbSuffix" runat="server" GroupName="target" Text="Save the PDF with the suffix" /></td><td><asp:TextBox ID="tbSuffix" runat="server" /></td></tr>
<tr><td colspan="2"><asp:RadioButton ID="rbOverwrite" runat="server" GroupName="target" Text="Overwrite the original document" /></td></tr>
</table>
<p><asp:Label ID="lbError" runat="server" ForeColor="Red" Text="The suffix cannot be empty." /></p>
<asp:Button ID="bOk" runat="server" Text="OK" OnClick="bOk_Click" />
<input type="hidden" id="tbBackURL" runat="server" />
<input type="hidden" id="tbAction" runat="server" />
</form>
<script type="text/javascript">ws_action("tbAction", "tbBackURL");</script>
</body>
</html>
