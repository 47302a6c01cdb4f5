// The example's part of SharePoint: its lists, kept in memory while the site runs, and the item form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

public static class Host
{
	static readonly Dictionary<string, SPList> lists = new Dictionary<string, SPList>();

	// The list that the query string names (?List=...), "Items" when it names none
	public static string ListName {
		get { return HttpContext.Current.Request.QueryString["List"] ?? "Items"; }
	}

	public static string Query {
		get { return "List=" + HttpUtility.UrlEncode(ListName); }
	}

	public static SPList List {
		get {
			string name = ListName;
			lock (lists) {
				if (!lists.ContainsKey(name))
					lists[name] = new SPList();
				return lists[name];
			}
		}
	}
}

/// <summary>
/// The site's pages, written without indentation: Mono's writer indents a text box's closing tag, which adds to its value on every post back
/// </summary>
public class HostPage : Page
{
	protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw) {
		return new HtmlTextWriter(tw, "");
	}
}

/// <summary>
/// The item form: new (no ID), edit (ID and Mode=Edit) or display (ID); each field in a table row, its label in the first cell.
/// </summary>
public class ItemForm : HostPage
{
	readonly List<BaseFieldControl> fieldControls = new List<BaseFieldControl>();
	SPListItem item;

	protected override void OnInit(EventArgs e) {
		base.OnInit(e);
		string id = Request.QueryString["ID"];
		SPContext.Current.List = Host.List;
		SPContext.Current.ListItem = item = (id == null) ? Host.List.AddItem() : Host.List.GetItemById(int.Parse(id));
		SPControlMode mode = (id == null) ? SPControlMode.New : (Request.QueryString["Mode"] == "Edit") ? SPControlMode.Edit : SPControlMode.Display;

		HtmlForm form = new HtmlForm();
		Controls.Add(new LiteralControl("<html><head><title>Item</title></head><body>"));
		Controls.Add(form);
		Controls.Add(new LiteralControl("</body></html>"));
		form.Controls.Add(new LiteralControl("<table>"));
		foreach (SPField field in Host.List.Fields) {
			BaseFieldControl control = CreateFieldControl(field);
			control.ID = field.InternalName + "Field";
			control.ControlMode = mode;
			fieldControls.Add(control);
			form.Controls.Add(new LiteralControl("<tr><td class='ms-formlabel'>" + HttpUtility.HtmlEncode(field.Title) + (field.Required ? " *" : "") + "</td><td class='ms-formbody'>"));
			form.Controls.Add(control);
			form.Controls.Add(new LiteralControl("</td></tr>"));
		}
		form.Controls.Add(new LiteralControl("</table>"));
		if (mode != SPControlMode.Display) {
			Button save = new Button() { ID = "Save", Text = "Save" };
			save.Click += Save_Click;
			form.Controls.Add(save);
		}
		form.Controls.Add(new LiteralControl(" <a href='Default.aspx?" + Host.Query + "'>Back to the list</a>"));
	}

	protected virtual BaseFieldControl CreateFieldControl(SPField field) {
		return field.FieldRenderingControl;
	}

	void Save_Click(object sender, EventArgs e) {
		if (!IsValid)
			return;
		foreach (BaseFieldControl control in fieldControls)
			item[control.Field.Id] = control.Value;
		item.Update();
		Response.Redirect("Default.aspx?" + Host.Query);
	}
}
