<%@ Page Language="C#" Inherits="HostPage" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
// The column page: a new column (no Field) or the settings of an existing one, in the editor that fldtypes names.
SPField field;
IFieldEditor editor;

protected void Page_Init(object sender, EventArgs e) {
	SPContext.Current.List = Host.List;
	string name = Request.QueryString["Field"];
	field = (name == null) ? Host.List.Fields.CreateNewField("ActiveField", Request.Form["ColumnName"] ?? "") : Host.List.Fields.GetFieldByInternalName(name);
	ColumnName.Enabled = (name == null);
	editor = (IFieldEditor)LoadControl("~" + field.FieldTypeDefinition.FieldEditorUserControl);
	Editor.Controls.Add((Control)editor);
}

protected void Page_Load(object sender, EventArgs e) {
	editor.InitializeWithField(field);
	if (!IsPostBack) {
		ColumnName.Text = field.Title;
		Required.Checked = field.Required;
	}
}

protected void Save_Click(object sender, EventArgs e) {
	field.Required = Required.Checked;
	editor.OnSaveChange(field, ColumnName.Enabled);
	if (ColumnName.Enabled)
		Host.List.Fields.Add(field);
	else
		field.Update();
	Response.Redirect("Default.aspx?" + Host.Query);
}
</script>
<html><head><title>Column</title></head><body><form runat="server">
<p>Column name: <asp:TextBox ID="ColumnName" runat="server" /> <asp:CheckBox ID="Required" runat="server" Text="Require that this column contains information" /></p>
<asp:PlaceHolder ID="Editor" runat="server" />
<asp:Button ID="Save" runat="server" Text="Save" OnClick="Save_Click" /> <a href="Default.aspx?<%= Host.Query %>">Back to the list</a>
</form></body></html>
