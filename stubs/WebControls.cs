// Stand-in for SharePoint 2010's field web controls (Microsoft.SharePoint.WebControls): the field
// editor interface, rendering templates and the base of field controls, doing what the host does.
using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
	public interface IFieldEditor
	{
		bool DisplayAsNewSection { get; }
		void InitializeWithField(SPField field);
		void OnSaveChange(SPField field, bool isNewField);
	}

	public class TemplateContainer : Control, INamingContainer
	{
	}

	[ParseChildren(true)]
	public class RenderingTemplate : Control
	{
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
		public ITemplate Template { get; set; }
	}

	public abstract class BaseFieldControl : Control, INamingContainer, IValidator
	{
		public BaseFieldControl() {
			IsValid = true;
		}

		public string FieldName { get; set; }
		public SPControlMode ControlMode { get; set; }
		public string CssClass { get; set; }
		public short TabIndex { get; set; }
		public bool IsValid { get; set; }
		public string ErrorMessage { get; set; }
		public abstract object Value { get; set; }
		protected TemplateContainer TemplateContainer { get; private set; }

		protected virtual string DefaultTemplateName {
			get { return null; }
		}

		public SPList List {
			get { return SPContext.Current.List; }
		}

		public SPListItem ListItem {
			get { return SPContext.Current.ListItem; }
		}

		public SPItem Item {
			get { return ListItem; }
		}

		public int ItemId {
			get { return ListItem.ID; }
		}

		public SPField Field {
			get { return List.Fields.GetFieldByInternalName(FieldName); }
		}

		public object ItemFieldValue {
			get { return ListItem[Field.Id]; }
		}

		protected override void OnInit(EventArgs e) {
			base.OnInit(e);
			Page.Validators.Add(this);
		}

		// Instantiates the RenderingTemplate whose ID is DefaultTemplateName, from the site's ~/_controltemplates.
		protected override void CreateChildControls() {
			TemplateContainer = new TemplateContainer();
			foreach (string file in Directory.GetFiles(Context.Server.MapPath("~/_controltemplates"), "*.ascx")) {
				foreach (Control control in Page.LoadControl("~/_controltemplates/" + Path.GetFileName(file)).Controls) {
					RenderingTemplate template = control as RenderingTemplate;
					if (template != null && template.ID == DefaultTemplateName)
						template.Template.InstantiateIn(TemplateContainer);
				}
			}
			Controls.Add(TemplateContainer);
		}

		protected override void OnLoad(EventArgs e) {
			EnsureChildControls();
			if (ControlMode == SPControlMode.Edit && !Page.IsPostBack)
				Value = ItemFieldValue;
			base.OnLoad(e);
		}

		/// <summary>
		/// This stub never sets IsValid to false, so a required field left empty still passes
		/// unless a subclass checks it; SharePoint's base control marks it invalid.
		/// </summary>
		public virtual void Validate() {
			IsValid = true;
			if (Field.Required)
				ErrorMessage = "You must specify a value for this required field.";
		}

		protected virtual void RenderFieldForDisplay(HtmlTextWriter output) {
		}

		protected override void Render(HtmlTextWriter output) {
			if (ControlMode == SPControlMode.Display)
				RenderFieldForDisplay(output);
			else
				base.Render(output);
			if (!IsValid)
				output.Write("<br /><span class='ms-formvalidation'>" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
		}
	}
}
