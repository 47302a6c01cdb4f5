<%@ Control Language="C#" %>
<SharePoint:RenderingTemplate ID="SybeZoControlTemplate" runat="server">
  <Template>
    <script type="text/javascript" src="/_layouts/ActiveField/ActiveField.js"></script>
    <asp:Panel ID="MainPanel" runat="server" />
    <asp:Panel ID="ReadOnlyPanel" runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
