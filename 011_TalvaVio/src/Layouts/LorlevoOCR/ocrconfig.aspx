<%@ Page Language="C#" Inherits="TalvaVio.Layouts.LorlevoOCR.ocrconfig, TalvaVio" %>
<%@ Register TagPrefix="Lorlevo" Namespace="TalvaVio" Assembly="TalvaVio" %>
<!DOCTYPE html>
<html>
<head><title>Lorlevo OCR settings</title><script type="text/javascript" src="lorlevo.js"></script></head>
<body>
<form id="form1" runat="server">
<Lorlevo:ocrconfigcontrol ID="ocrconfigcontrol1" runat="server" />
</form>
</body>
</html>
