// Stand-in for the SharePoint 2010 object model (Microsoft.SharePoint.dll): only the members that
// ActiveField and the example host call, keeping fields, items and custom properties in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
	public enum SPControlMode { Invalid, Display, Edit, New }

	public enum SPAddFieldOptions { Default }

	public class SPContext
	{
		public static SPContext Current {
			get {
				HttpContext http = HttpContext.Current;
				if (http == null)
					return null;
				SPContext context = http.Items[typeof(SPContext)] as SPContext;
				if (context == null)
					http.Items[typeof(SPContext)] = context = new SPContext();
				return context;
			}
		}

		/// <summary>
		/// Both are settable here so the host can fill them in; in SharePoint, List and ListItem
		/// are read-only and set by SharePoint for the request.
		/// </summary>
		public SPList List { get; set; }
		public SPListItem ListItem { get; set; }
	}

	public class SPFieldTypeDefinition
	{
		public string FieldTypeClass { get; private set; }
		public string FieldEditorUserControl { get; private set; }

		// Reads the fldtypes*.xml files of the folder that the setting SharePointTemplate names, as SharePoint reads TEMPLATE\XML.
		public static SPFieldTypeDefinition Find(string typeName) {
			string folder = Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["SharePointTemplate"], "XML");
			foreach (string file in Directory.GetFiles(folder, "fldtypes*.xml")) {
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				XmlNode type = doc.SelectSingleNode("/FieldTypes/FieldType[Field[@Name='TypeName'] = '" + typeName + "']");
				if (type != null)
					return new SPFieldTypeDefinition() {
						FieldTypeClass = type.SelectSingleNode("Field[@Name='FieldTypeClass']").InnerText,
						FieldEditorUserControl = type.SelectSingleNode("Field[@Name='FieldEditorUserControl']").InnerText
					};
			}
			throw new ArgumentException("Field type " + typeName + " is not installed properly.");
		}
	}

	public class SPField
	{
		private readonly Dictionary<string, object> customProperties = new Dictionary<string, object>();

		public SPField(SPFieldCollection fields, string fieldName) {
			Id = Guid.NewGuid();
			InternalName = fieldName;
			Title = fieldName;
		}

		public SPField(SPFieldCollection fields, string typeName, string displayName) : this(fields, displayName.Replace(" ", "")) {
			Title = displayName;
		}

		public Guid Id { get; private set; }
		public string InternalName { get; private set; }
		public string Title { get; set; }
		public bool Required { get; set; }
		public SPFieldTypeDefinition FieldTypeDefinition { get; internal set; }

		public object GetCustomProperty(string propertyName) {
			object value;
			customProperties.TryGetValue(propertyName, out value);
			return value;
		}

		public void SetCustomProperty(string propertyName, object propertyValue) {
			customProperties[propertyName] = propertyValue;
		}

		/// <summary>
		/// Empty in this stub; in SharePoint, Update saves the field's changed settings, custom
		/// properties included, to the list.
		/// </summary>
		public virtual void Update() {
		}

		public virtual void OnAdded(SPAddFieldOptions op) {
		}

		public virtual BaseFieldControl FieldRenderingControl {
			get { return null; }
		}

		public virtual string GetFieldValueAsHtml(object value) {
			return value == null ? "" : SPHttpUtility.HtmlEncode(value.ToString());
		}
	}

	public class SPFieldMultiColumn : SPField
	{
		public SPFieldMultiColumn(SPFieldCollection fields, string fieldName) : base(fields, fieldName) {
		}

		public SPFieldMultiColumn(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) {
		}
	}

	/// <summary>
	/// Sub-columns written as ;#a;#b;#, a ';' inside a value doubled.
	/// </summary>
	public class SPFieldMultiColumnValue
	{
		private readonly List<string> values = new List<string>();

		public SPFieldMultiColumnValue(int numberOfFields) {
			for (int i = 0; i < numberOfFields; i++)
				values.Add("");
		}

		public SPFieldMultiColumnValue(string fieldValue) {
			StringBuilder current = null;
			for (int i = 0; i < fieldValue.Length; i++) {
				if (fieldValue[i] == ';' && i + 1 < fieldValue.Length && fieldValue[i + 1] == '#') {
					if (current != null)
						values.Add(current.ToString());
					current = new StringBuilder();
					i++;
				} else if (current != null) {
					current.Append(fieldValue[i]);
					if (fieldValue[i] == ';' && i + 1 < fieldValue.Length && fieldValue[i + 1] == ';')
						i++;
				}
			}
		}

		public string this[int index] {
			get { return values[index]; }
			set { values[index] = value; }
		}

		public override string ToString() {
			StringBuilder result = new StringBuilder(";#");
			foreach (string value in values)
				result.Append((value ?? "").Replace(";", ";;") + ";#");
			return result.ToString();
		}
	}

	public class SPFieldCollection : IEnumerable<SPField>
	{
		private readonly List<SPField> fields = new List<SPField>();

		public SPField CreateNewField(string typeName, string displayName) {
			SPFieldTypeDefinition definition = SPFieldTypeDefinition.Find(typeName);
			SPField field = (SPField)Activator.CreateInstance(Type.GetType(definition.FieldTypeClass, true), this, typeName, displayName);
			field.FieldTypeDefinition = definition;
			return field;
		}

		public string Add(SPField field) {
			fields.Add(field);
			field.OnAdded(SPAddFieldOptions.Default);
			return field.InternalName;
		}

		public SPField GetFieldByInternalName(string internalName) {
			SPField field = fields.Find(f => f.InternalName == internalName);
			if (field == null)
				throw new ArgumentException("Field " + internalName + " does not exist.");
			return field;
		}

		public IEnumerator<SPField> GetEnumerator() {
			return fields.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}

	public class SPList
	{
		public SPList() {
			Fields = new SPFieldCollection();
			Items = new List<SPListItem>();
		}

		public SPFieldCollection Fields { get; private set; }
		public List<SPListItem> Items { get; private set; }

		public SPListItem AddItem() {
			return new SPListItem(this);
		}

		/// <summary>
		/// Gives null for an unknown ID in this stub, where SharePoint throws an ArgumentException.
		/// </summary>
		public SPListItem GetItemById(int id) {
			return Items.Find(item => item.ID == id);
		}
	}

	public class SPItem
	{
		private readonly Dictionary<Guid, string> values = new Dictionary<Guid, string>();

		public int ID { get; protected set; }

		/// <summary>
		/// Every value is stored as its ToString() text and read back as a string, unlike
		/// SharePoint, which keeps typed values such as numbers and dates.
		/// </summary>
		public object this[Guid fieldId] {
			get {
				string value;
				values.TryGetValue(fieldId, out value);
				return value;
			}
			set { values[fieldId] = value == null ? null : value.ToString(); }
		}
	}

	public class SPListItem : SPItem
	{
		internal SPListItem(SPList list) {
			ParentList = list;
		}

		public SPList ParentList { get; private set; }

		/// <summary>
		/// Only gives a new item its ID and adds it to the list; values set through the indexer are
		/// kept at once, whereas SharePoint writes them to the database only on Update.
		/// </summary>
		public void Update() {
			if (ID == 0) {
				ID = ParentList.Items.Count + 1;
				ParentList.Items.Add(this);
			}
		}
	}
}

namespace Microsoft.SharePoint.Utilities
{
	public static class SPHttpUtility
	{
		public static string HtmlEncode(string s) {
			return HttpUtility.HtmlEncode(s);
		}
	}
}

// Imported by the sources; nothing in them is used.
namespace Microsoft.SharePoint.Administration
{
	public class SPFarm
	{
	}
}

namespace Microsoft.SharePoint.Security
{
	public class SharePointPermissionAttribute : Attribute
	{
	}
}
