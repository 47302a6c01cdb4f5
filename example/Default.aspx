<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<html><head><title>List <%= HttpUtility.HtmlEncode(Host.ListName) %></title></head><body>
<h1>List <%= HttpUtility.HtmlEncode(Host.ListName) %></h1>
<p><a href="Item.aspx?<%= Host.Query %>">New item</a> | <a href="Column.aspx?<%= Host.Query %>">New column</a></p>
<table border="1" cellpadding="4"><tr><th>ID</th>
<% foreach (SPField field in Host.List.Fields) { %><th><a href="Column.aspx?<%= Host.Query %>&amp;Field=<%= field.InternalName %>"><%= HttpUtility.HtmlEncode(field.Title) %></a></th><% } %><th></th></tr>
<% foreach (SPListItem item in Host.List.Items) { %><tr><td><%= item.ID %></td>
<% foreach (SPField field in Host.List.Fields) { %><td class="value"><%= field.GetFieldValueAsHtml(item[field.Id]) %></td><% } %>
<td><a href="Item.aspx?<%= Host.Query %>&amp;ID=<%= item.ID %>">View</a> <a href="Item.aspx?<%= Host.Query %>&amp;ID=<%= item.ID %>&amp;Mode=Edit">Edit</a></td></tr><% } %>
</table></body></html>
