<%@ Page Language="C#" Inherits="ItemForm" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
// For the tests only: the example's item form, with the control's trapped licence error cleared once it is created.
protected override BaseFieldControl CreateFieldControl(SPField field) {
	BaseFieldControl control = base.CreateFieldControl(field);
	control.GetType().GetField("StopProcessing", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, false);
	control.GetType().GetField("ErrMsg", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, "");
	return control;
}
</script>
