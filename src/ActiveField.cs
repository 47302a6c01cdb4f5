using System;
using System.Text;
using System.Xml;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace GalvoRix
{
	/// <summary>
	/// Multi-column field whose settings live as string custom properties. Edits are staged in
	/// static dictionaries keyed by PropertyID and only written to the field schema by Update.
	/// </summary>
	public class ActiveField : SPFieldMultiColumn
	{
		public const string DATASOURCETYPE_SQL = "sql";
		public const string DATASOURCETYPE_XML = "xml";

		// v2.0
		public const string ALLOWEDIT_EDITABLE = "editable";
		public const string ALLOWEDIT_READONLY = "readonly";
		public const string ALLOWEDIT_IMMUTABLE = "immutable";
		public const string ALLOWEDIT_INVISIBLE = "invisible";
		public const string ALLOWEDIT_HIDDEN = "hidden";

		public const string ALLOWFILTER_DEFAULT = "default";
		public const string ALLOWFILTER_NONE = "none";

		public const string OVERWRITEPOLICY_NEVER = "Never";
		public const string OVERWRITEPOLICY_WHENCHANGED = "WhenChanged";
		public const string OVERWRITEPOLICY_WHENCHANGEDVALUE = "WhenChangedValue";
		public const string OVERWRITEPOLICY_ALWAYS = "Always";

		public const string DISPLAYTYPE_DROPDOWN = "DropDown";
		public const string DISPLAYTYPE_CHECKBOXES = "Checkboxes";
		public const string DISPLAYTYPE_RADIOH = "RadioH";
		public const string DISPLAYTYPE_RADIOV = "RadioV";
		public const string DISPLAYTYPE_TEXTBOX = "TextBox";
		public const string DISPLAYTYPE_BUTTON = "Button";
		public const string DISPLAYTYPE_RAW = "Raw";
		public const string DISPLAYTYPE_DATE = "Date";

		public const string YES = "Yes";
		public const string NO = "No";

		/// <summary>
		/// These dictionaries are static, so they are shared by every ActiveField in the app domain
		/// and by concurrent requests. An entry lives until Update removes it for the same
		/// PropertyID.
		/// </summary>
		private static IDictionary<string, string> customWebServiceURL
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customFieldIdSuffix
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customMaxHeight
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customMaxWidth
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customAutoPostBack
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customTypeAhead
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customAllowEdit
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customCoverPageOnPostBack
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customDefaultValueURL
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customDefaultValueXSL
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customXSLT
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customOverwritePolicy
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customDisplayType
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customDataSourceType
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customSQLConnectionString
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customValidationCondition
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customTextMask
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customToolTip
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customValidationMessage
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customSQLQuery
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customAllowFilter
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customDynamicLabel
			= new ConcurrentDictionary<string, string>();
		private static IDictionary<string, string> customHelp
			= new ConcurrentDictionary<string, string>();

		public ActiveField(SPFieldCollection fields, string fieldName)
			: base(fields, fieldName) {
		}
		
		public ActiveField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) {
		}

		/// <summary>
		/// Each access creates a new control bound to this field by InternalName. The control reads
		/// its settings back through the properties above.
		/// </summary>
		public override BaseFieldControl FieldRenderingControl {
			get {
				BaseFieldControl fieldControl = new ActiveFieldControl();
				fieldControl.FieldName = this.InternalName;
				return fieldControl;
			}
		}

		/// <summary>
		/// 동일한 Form에 serviceURL Custom Property를 공유하는 여러 ActiveField를 추가할 경우 같은 값으로 덮어쓰는 문제가 있다. Custom Dictionary와 property를 조합해서 이 문제를 해소한다. 현재 SPContext의 HashCode(없으면 필드 Id)를 string으로 만들어 property의 이름을 만든다.
		 /// </summary>
		public string PropertyID {
			// Every staged setting is keyed by this string. When there is no SPContext, all
			// ActiveField instances with the same Id share one entry in each dictionary.
			get {
				return (SPContext.Current != null) ?SPContext.Current.GetHashCode().ToString() : Id.ToString();
			}
		}

		//values in XML
		public string WebServiceURL {
			// A staged value for the current PropertyID takes precedence over the stored custom
			// property. A missing property reads as an empty string, never null.
			get {
				if(customWebServiceURL.ContainsKey(PropertyID))
					return customWebServiceURL[PropertyID];
				else {
					object value = GetCustomProperty("WebServiceURL");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			// This only stages the value. Nothing reaches the field schema until Update runs under
			// the same PropertyID.
			set {
				if(!customWebServiceURL.ContainsKey(PropertyID))
					customWebServiceURL.Add(PropertyID, value);
				else
					customWebServiceURL[PropertyID] = value;
			}
		}

		public string FieldIdSuffix {
			get {
				if(customFieldIdSuffix.ContainsKey(PropertyID))
					return customFieldIdSuffix[PropertyID];
				else {
					object value = GetCustomProperty("FieldIdSuffix");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customFieldIdSuffix.ContainsKey(PropertyID))
					customFieldIdSuffix.Add(PropertyID, value);
				else
					customFieldIdSuffix[PropertyID] = value;
			}
		}

		public string MaxHeight {
			get {
				if(customMaxHeight.ContainsKey(PropertyID))
					return customMaxHeight[PropertyID];
				else {
					object value = GetCustomProperty("MaxHeight");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customMaxHeight.ContainsKey(PropertyID))
					customMaxHeight.Add(PropertyID, value);
				else
					customMaxHeight[PropertyID] = value;
			}
		}

		public string MaxWidth {
			get {
				if(customMaxWidth.ContainsKey(PropertyID))
					return customMaxWidth[PropertyID];
				else {
					object value = GetCustomProperty("MaxWidth");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customMaxWidth.ContainsKey(PropertyID))
					customMaxWidth.Add(PropertyID, value);
				else
					customMaxWidth[PropertyID] = value;
			}
		}

		public string AutoPostBack {
			get {
				if(customAutoPostBack.ContainsKey(PropertyID))
					return customAutoPostBack[PropertyID];
				else {
					object value = GetCustomProperty("AutoPostBack");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customAutoPostBack.ContainsKey(PropertyID))
					customAutoPostBack.Add(PropertyID, value);
				else
					customAutoPostBack[PropertyID] = value;
			}
		}

		public string TypeAhead {
			get {
				if(customTypeAhead.ContainsKey(PropertyID))
					return customTypeAhead[PropertyID];
				else {
					object value = GetCustomProperty("TypeAhead");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customTypeAhead.ContainsKey(PropertyID))
					customTypeAhead.Add(PropertyID, value);
				else
					customTypeAhead[PropertyID] = value;
			}
		}

		public string AllowEdit {
			get {
				if(customAllowEdit.ContainsKey(PropertyID))
					return customAllowEdit[PropertyID];
				else {
					object value = GetCustomProperty("AllowEdit");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customAllowEdit.ContainsKey(PropertyID))
					customAllowEdit.Add(PropertyID, value);
				else
					customAllowEdit[PropertyID] = value;
			}
		}

		public string CoverPageOnPostBack {
			get {
				if(customCoverPageOnPostBack.ContainsKey(PropertyID))
					return customCoverPageOnPostBack[PropertyID];
				else {
					object value = GetCustomProperty("CoverPageOnPostBack");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customCoverPageOnPostBack.ContainsKey(PropertyID))
					customCoverPageOnPostBack.Add(PropertyID, value);
				else
					customCoverPageOnPostBack[PropertyID] = value;
			}
		}

		public string DefaultValueURL {
			get {
				if(customDefaultValueURL.ContainsKey(PropertyID))
					return customDefaultValueURL[PropertyID];
				else {
					object value = GetCustomProperty("DefaultValueURL");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customDefaultValueURL.ContainsKey(PropertyID))
					customDefaultValueURL.Add(PropertyID, value);
				else
					customDefaultValueURL[PropertyID] = value;
			}
		}

		public string DefaultValueXSL {
			get {
				if(customDefaultValueXSL.ContainsKey(PropertyID))
					return customDefaultValueXSL[PropertyID];
				else {
					object value = GetCustomProperty("DefaultValueXSL");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customDefaultValueXSL.ContainsKey(PropertyID))
					customDefaultValueXSL.Add(PropertyID, value);
				else
					customDefaultValueXSL[PropertyID] = value;
			}
		}

		public string XSLT {
			get {
				if(customXSLT.ContainsKey(PropertyID))
					return customXSLT[PropertyID];
				else {
					object value = GetCustomProperty("XSLT");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customXSLT.ContainsKey(PropertyID))
					customXSLT.Add(PropertyID, value);
				else
					customXSLT[PropertyID] = value;
			}
		}

		public string OverwritePolicy {
			get {
				if(customOverwritePolicy.ContainsKey(PropertyID))
					return customOverwritePolicy[PropertyID];
				else {
					object value = GetCustomProperty("OverwritePolicy");
            		// An empty stored string counts as unset here, so the policy falls back to
            		// Never. Most other settings return the empty string as is.
            		if (value == null || (string)value == "")
						return OVERWRITEPOLICY_NEVER;
					else
						return value.ToString();
				}
			}
			set {
				if(!customOverwritePolicy.ContainsKey(PropertyID))
					customOverwritePolicy.Add(PropertyID, value);
				else
					customOverwritePolicy[PropertyID] = value;
			}
		}

		public string DisplayType {
			get {
				if(customDisplayType.ContainsKey(PropertyID))
					return customDisplayType[PropertyID];
				else {
					object value = GetCustomProperty("DisplayType");
					// An unset or empty DisplayType renders as a drop-down. The control's switch
					// statements also treat anything unmatched as DropDown.
					if (value == null || (string)value == "")
						return DISPLAYTYPE_DROPDOWN;
					else
						return value.ToString();
				}
			}
			set {
				if(!customDisplayType.ContainsKey(PropertyID))
					customDisplayType.Add(PropertyID, value);
				else
					customDisplayType[PropertyID] = value;
			}
		}

		public string DataSourceType {
			get {
				if(customDataSourceType.ContainsKey(PropertyID))
					return customDataSourceType[PropertyID];
				else {
					object value = GetCustomProperty("DataSourceType");
					// An unset or empty DataSourceType means xml, so a new field reads from
					// WebServiceURL or the XSLT text rather than ODBC.
					if (value == null || (string)value == "")
						return DATASOURCETYPE_XML;
					else
						return value.ToString();
				}
			}
			set {
				if(!customDataSourceType.ContainsKey(PropertyID))
					customDataSourceType.Add(PropertyID, value);
				else
					customDataSourceType[PropertyID] = value;
			}
		}

		public string SQLConnectionString {
			get {
				if(customSQLConnectionString.ContainsKey(PropertyID))
					return customSQLConnectionString[PropertyID];
				else {
					object value = GetCustomProperty("SQLConnectionString");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customSQLConnectionString.ContainsKey(PropertyID))
					customSQLConnectionString.Add(PropertyID, value);
				else
					customSQLConnectionString[PropertyID] = value;
			}
		}

		public string ValidationCondition {
			get {
				if(customValidationCondition.ContainsKey(PropertyID))
					return customValidationCondition[PropertyID];
				else {
					object value = GetCustomProperty("ValidationCondition");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}	
			}
			set {
				if(!customValidationCondition.ContainsKey(PropertyID))
					customValidationCondition.Add(PropertyID, value);
				else
					customValidationCondition[PropertyID] = value;
			}
		}

		public string TextMask {
			get {
				if(customTextMask.ContainsKey(PropertyID))
					return customTextMask[PropertyID];
				else {
					object value = GetCustomProperty("TextMask");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customTextMask.ContainsKey(PropertyID))
					customTextMask.Add(PropertyID, value);
				else
					customTextMask[PropertyID] = value;
			}
		}

		public string ToolTip {
			get {
				if(customToolTip.ContainsKey(PropertyID))
					return customToolTip[PropertyID];
				else {
					object value = GetCustomProperty("ToolTip");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customToolTip.ContainsKey(PropertyID))
					customToolTip.Add(PropertyID, value);
				else
					customToolTip[PropertyID] = value;
			}
		}

		public string ValidationMessage {
			get {
				if(customValidationMessage.ContainsKey(PropertyID))
					return customValidationMessage[PropertyID];
				else {
					object value = GetCustomProperty("ValidationMessage");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customValidationMessage.ContainsKey(PropertyID))
					customValidationMessage.Add(PropertyID, value);
				else
					customValidationMessage[PropertyID] = value;
			}
		}

		/// <summary>
		/// QUERY STRING TO DATA SOURCE
		/// </summary>
		public string SQLQuery {
			get {
				if(customSQLQuery.ContainsKey(PropertyID))
					return customSQLQuery[PropertyID];
				else {
					object value = GetCustomProperty("SQLQuery");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customSQLQuery.ContainsKey(PropertyID))
					customSQLQuery.Add(PropertyID, value);
				else
					customSQLQuery[PropertyID] = value;
			}
		}

		public string AllowFilter {
			get {
				if(customAllowFilter.ContainsKey(PropertyID))
					return customAllowFilter[PropertyID];
				else {
					object value = GetCustomProperty("AllowFilter");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customAllowFilter.ContainsKey(PropertyID))
					customAllowFilter.Add(PropertyID, value);
				else
					customAllowFilter[PropertyID] = value;
			}
		}

		public string DynamicLabel {
			get {
				if(customDynamicLabel.ContainsKey(PropertyID))
					return customDynamicLabel[PropertyID];
				else {
					object value = GetCustomProperty("DynamicLabel");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customDynamicLabel.ContainsKey(PropertyID))
					customDynamicLabel.Add(PropertyID, value);
				else
					customDynamicLabel[PropertyID] = value;
			}
		}

		public string Help {
			get {
				if(customHelp.ContainsKey(PropertyID))
					return customHelp[PropertyID];
				else {
					object value = GetCustomProperty("Help");
					if (value == null)
						return string.Empty;
					else
						return value.ToString();
				}
			}
			set {
				if(!customHelp.ContainsKey(PropertyID))
					customHelp.Add(PropertyID, value);
				else
					customHelp[PropertyID] = value;
			}
		}
		
		/// <summary>
		/// Each getter returns either the staged value or the stored one, so every property is
		/// rewritten each time. Computed defaults such as Never, DropDown and xml become persisted
		/// strings on the first Update.
		/// </summary>
		public override void Update() {
			SetCustomProperty("ValidationCondition", ValidationCondition.ToString());
			SetCustomProperty("ToolTip", ToolTip.ToString());
			SetCustomProperty("TextMask", TextMask.ToString());
			SetCustomProperty("ValidationMessage", ValidationMessage.ToString());
			SetCustomProperty("DataSourceType", DataSourceType.ToString());
			SetCustomProperty("SQLConnectionString", SQLConnectionString.ToString());
			SetCustomProperty("SQLQuery", SQLQuery.ToString());
			SetCustomProperty("WebServiceURL", WebServiceURL.ToString());
			SetCustomProperty("XSLT", XSLT.ToString());
			SetCustomProperty("AutoPostBack", AutoPostBack.ToString());
			SetCustomProperty("TypeAhead", TypeAhead.ToString());
			SetCustomProperty("CoverPageOnPostBack", CoverPageOnPostBack.ToString());
			SetCustomProperty("DefaultValueURL", DefaultValueURL.ToString());
			SetCustomProperty("DefaultValueXSL", DefaultValueXSL.ToString());
			SetCustomProperty("OverwritePolicy", OverwritePolicy.ToString());
			SetCustomProperty("DisplayType", DisplayType.ToString());
			SetCustomProperty("MaxHeight", MaxHeight.ToString());
			SetCustomProperty("MaxWidth", MaxWidth.ToString());
			SetCustomProperty("FieldIdSuffix", FieldIdSuffix.ToString());
			SetCustomProperty("AllowEdit", AllowEdit.ToString());	
			SetCustomProperty("AllowFilter", AllowFilter.ToString());		
			SetCustomProperty("DynamicLabel", DynamicLabel.ToString());	
			SetCustomProperty("Help", Help.ToString());	
			// The custom properties must be set before base.Update, or they are not saved with the
			// field.
			base.Update();
			// Staged entries are cleared only after base.Update returns. If it throws, they remain
			// and later reads under the same PropertyID still see the unsaved values.
			if(customValidationCondition.ContainsKey(PropertyID))
				customValidationCondition.Remove(PropertyID);
			if(customToolTip.ContainsKey(PropertyID))
				customToolTip.Remove(PropertyID);
			if(customTextMask.ContainsKey(PropertyID))
				customTextMask.Remove(PropertyID);
			if(customValidationMessage.ContainsKey(PropertyID))
				customValidationMessage.Remove(PropertyID);

			if(customSQLConnectionString.ContainsKey(PropertyID))
				customSQLConnectionString.Remove(PropertyID);
			if(customSQLQuery.ContainsKey(PropertyID))
				customSQLQuery.Remove(PropertyID);

			if(customDataSourceType.ContainsKey(PropertyID))
				customDataSourceType.Remove(PropertyID);
			if(customWebServiceURL.ContainsKey(PropertyID))
				customWebServiceURL.Remove(PropertyID);
			if(customXSLT.ContainsKey(PropertyID))
				customXSLT.Remove(PropertyID);
			if(customDefaultValueURL.ContainsKey(PropertyID))
				customDefaultValueURL.Remove(PropertyID);
			if(customDefaultValueXSL.ContainsKey(PropertyID))
				customDefaultValueXSL.Remove(PropertyID);
			if(customOverwritePolicy.ContainsKey(PropertyID))
				customOverwritePolicy.Remove(PropertyID);
			if(customDisplayType.ContainsKey(PropertyID))
				customDisplayType.Remove(PropertyID);
			if(customMaxHeight.ContainsKey(PropertyID))
				customMaxHeight.Remove(PropertyID);
			if(customMaxWidth.ContainsKey(PropertyID))
				customMaxWidth.Remove(PropertyID);

			if(customCoverPageOnPostBack.ContainsKey(PropertyID))
				customCoverPageOnPostBack.Remove(PropertyID);
			if(customFieldIdSuffix.ContainsKey(PropertyID))
				customFieldIdSuffix.Remove(PropertyID);
			if(customAllowEdit.ContainsKey(PropertyID))
				customAllowEdit.Remove(PropertyID);

			if(customAllowFilter.ContainsKey(PropertyID))
				customAllowFilter.Remove(PropertyID);
			if(customDynamicLabel.ContainsKey(PropertyID))
				customDynamicLabel.Remove(PropertyID);
			if(customHelp.ContainsKey(PropertyID))
				customHelp.Remove(PropertyID);
		}

		/// <summary>
		/// Properties staged before the field existed are written into its schema here. That is why
		/// Update follows base.OnAdded.
		/// </summary>
		public override void OnAdded(SPAddFieldOptions op) {
			base.OnAdded(op);
			Update();
		}

		/// <remarks>
		/// does not support value type
		/// </remarks>
		public override string GetFieldValueAsHtml(object value) {
			// A null value renders as empty text. Value types are not supported, as the remarks
			// note.
			if (value == null) {
				return "";
			} else {
				// The raw item value is parsed into a BusinessQueryValue, and only its SavedValue
				// is rendered here.
				BusinessQueryValue fieldValue = new BusinessQueryValue(value.ToString());
				// An empty SavedValue renders as empty text for every display type, before any XML
				// parsing.
				if (fieldValue.SavedValue == "") {
					return "";
				}
				StringBuilder ret = new StringBuilder();
				// Raw and any unrecognised DisplayType fall to default and render nothing.
				switch (DisplayType) {
					case DISPLAYTYPE_CHECKBOXES:
						XmlDocument doc = new XmlDocument();
						// External DTDs and entities are not resolved when the stored value is
						// loaded.
						doc.XmlResolver = null;
						string savedValue = fieldValue.SavedValue;
						// Option text may contain bare ampersands, which LoadXml rejects. For
						// example, "A & B" becomes "A &amp; B" and comes back as InnerText "A &
						// B".
						savedValue = savedValue.Replace("&", "&amp;");
						doc.LoadXml(savedValue);

						// The saved value has the shape <select><option
						// value='v'>text</option>...</select>. With no options, nothing is
						// written, not even the empty list.
						XmlNodeList options = doc.SelectNodes("/select/option");
						if (options != null && options.Count >= 1) {
							ret.Append("<ul style='margin: 0px; padding: 0px; border: none;'>");
							foreach (XmlNode option in options) {
								// Only the option text is shown, HTML-encoded. The value attribute
								// is not rendered.
								ret.Append("<li>" + SPHttpUtility.HtmlEncode(option.InnerText) + "</li>");
							}
							ret.Append("</ul>");
						}
						break;
					// Button and the radio types hold a single choice, so only the first option is
					// shown.
					case DISPLAYTYPE_BUTTON:
					case DISPLAYTYPE_RADIOH:
					case DISPLAYTYPE_RADIOV:
						XmlDocument oneDoc = new XmlDocument();
						oneDoc.XmlResolver = null;
						string oneSavedValue = fieldValue.SavedValue;
						oneSavedValue = oneSavedValue.Replace("&", "&amp;");
						oneDoc.LoadXml(oneSavedValue);

						XmlNode oneNode = oneDoc.SelectSingleNode("/select/option[1]");
						if (oneNode != null) {
							ret.Append(SPHttpUtility.HtmlEncode(oneNode.InnerText));
						}
						break;
					case DISPLAYTYPE_TEXTBOX:
						// The text is encoded before newlines become <br />, so the inserted tags
						// are not escaped. For example, "a<b\nc" renders as "a&lt;b<br />c".
						ret.Append(SPHttpUtility.HtmlEncode(fieldValue.SavedValue.Trim()).Replace("\n", "<br />"));
						break;
					case DISPLAYTYPE_DATE:
						ret.Append(SPHttpUtility.HtmlEncode(fieldValue.SavedValue.Trim()).Replace("\n", "<br />"));
						break;
					// This uses the same first-option rendering as the single-choice types.
					case DISPLAYTYPE_DROPDOWN:
						XmlDocument plainDoc = new XmlDocument();
						plainDoc.XmlResolver = null;
						string plainSavedValue = fieldValue.SavedValue;
						plainSavedValue = plainSavedValue.Replace("&", "&amp;");
						plainDoc.LoadXml(plainSavedValue);

						XmlNode plainNode = plainDoc.SelectSingleNode("/select/option[1]");
						if (plainNode != null) {
							ret.Append(SPHttpUtility.HtmlEncode(plainNode.InnerText));
						}
						break;
					default:
						break;
				}
				return ret.ToString();
			}
		}
	}
}
