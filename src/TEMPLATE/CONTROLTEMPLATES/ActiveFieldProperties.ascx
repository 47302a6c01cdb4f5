<%@ Control Language="C#" Inherits="GalvoRix.ActiveFieldProperties" %>
<asp:Panel ID="MainPanel" runat="server" />
