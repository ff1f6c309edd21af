<%@ Page Language="C#" Inherits="TalvaVio.wsConvert, TalvaVio" %>
<!DOCTYPE html>
<html>
<head><title>Convert to searchable PDF</title><script type="text/javascript" src="LorlevoOCR/lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<table id="tblControls" runat="server">
<tr><td>OCR language</td><td id="trDispLanguage" runat="server"><span id="tdLanguages" runat="server"></span> <span id="tdChangeLang" runat="server"></span></td></tr>
<tr id="trLanguages" runat="server"><td>OCR language</td><td><asp:DropDownList ID="cbLang1" runat="server" /> <asp:CheckBox ID="cbUseSecond" runat="server" Text="Second language" onclick="ws_usesecond()" /> <asp:DropDownList ID="cbLang2" runat="server" /></td></tr>
<tr><td><asp:RadioButton ID="rbNewDocument" runat="server" GroupName="target" Text="New document" onclick="ws_newname()" /></td><td id="lblNewDocName" runat="server"><asp:TextBox ID="textNewDocName" runat="server" /></td></tr>
<tr><td colspan="2"><asp:RadioButton ID="rbOverwrie" runat="server" GroupName="target" Text="Overwrite the document" onclick="ws_newname()" /></td></tr>
<tr><td colspan="2"><div id="divBtnOk" runat="server"></div></td></tr>
</table>
<table id="tblProgress" runat="server">
<tr><td><img id="imgWait" runat="server" alt="Please wait" /></td><td><asp:Label ID="lblInformation" runat="server" /></td></tr>
</table>
<p><asp:Label ID="lblError" runat="server" ForeColor="Red" /></p>
<input type="hidden" id="tbLanguage" runat="server" />
<input type="hidden" id="tbAction" runat="server" />
</form>
<script type="text/javascript">ws_action("tbAction");</script>
</body>
</html>
