<%@ Control Language="C#" Inherits="TalvaVio.ControlTemplates.TalvaVio.ucEditConfig, TalvaVio" %>
<table>
<tr><td>Document library</td><td><asp:DropDownList ID="cbDocLibs" runat="server" /></td></tr>
<tr><td>OCR language</td><td><asp:DropDownList ID="cbLangs" runat="server" /></td></tr>
<tr><td>Second OCR language</td><td><asp:DropDownList ID="cbLangs1" runat="server" /></td></tr>
<tr><td><asp:RadioButton ID="rbSuffix" runat="server" GroupName="target" Text="Save the PDF with the suffix" /></td><td><asp:TextBox ID="tbSuffix" runat="server" /></td></tr>
<tr><td colspan="2"><asp:RadioButton ID="rbOverwrite" runat="server" GroupName="target" Text="Overwrite the original document" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="cbConvertExisting" runat="server" Text="Convert the documents already in the library" /></td></tr>
</table>
<p><asp:Label ID="lbError" runat="server" ForeColor="Red" Visible="false" /></p>
<asp:Button ID="bOk" runat="server" Text="OK" OnClick="bOk_Click" />
<input type="hidden" id="tbAction" runat="server" />
