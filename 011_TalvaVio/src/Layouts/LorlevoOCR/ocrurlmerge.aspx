<%@ Page Language="C#" Inherits="TalvaVio.Layouts.LorlevoOCR.ocrurlmerge, TalvaVio" %>
<!DOCTYPE html>
<html>
<head><title>Merge documents</title><script type="text/javascript" src="lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>Folder URL</td><td><asp:TextBox ID="tbURL" runat="server" Columns="80" /></td></tr>
<tr><td>Merged document name</td><td><asp:TextBox ID="tbMergedName" runat="server" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="cbRecursive" runat="server" Text="Include subfolders" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="cbMergeSite" runat="server" Text="Merge all libraries of the site" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="cbDelete" runat="server" Text="Delete the merged documents" /></td></tr>
</table>
<p><asp:Label ID="lbError" runat="server" ForeColor="Red" /></p>
<asp:Button ID="btnMerge" runat="server" Text="Merge" OnClick="btnMerge_Click" />
<input type="hidden" id="tbBackURL" runat="server" />
<input type="hidden" id="tbAction" runat="server" />
<input type="hidden" id="tbListId" runat="server" />
</form>
<script type="text/javascript">ws_action("tbAction", "tbBackURL");</script>
</body>
</html>
