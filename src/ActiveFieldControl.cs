using System;
using System.Xml;
using System.Text;
using System.Data.Odbc;
using System.Net;
using System.Collections;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using BasicFrame.WebControls;
using eWorld.UI;


namespace GalvoRix {
    
    #region ActiveColPack

    /// <summary>
    /// The core classes to create the controls to render the field
    /// </summary>
    internal class ActiveFieldControl : BaseFieldControl
    {
        protected override string DefaultTemplateName {
            get {
                    return "SybeZoControlTemplate";
            }
        }

        protected string WebServiceURL;                                                             // The feed that determines the values
        protected string ParsedWebServiceURL = "";                                                  // The feed URL as parsed when the controls were created

        // Controls
        protected DropDownList LookUpList;                                                          //1: DropDown
        protected CheckBoxList CheckBoxList;                                                        //2: Checkboxes
        protected RadioButtonList RadioList;                                                        //3: RadioV or RadioH
        protected TextBox SimpleTextBox;                                                            //4: TextBox
        protected Button SimpleButton;                                                              //5: ActiveButton
        protected BDPLite DatePicker;                                                               //6: Date

        private string textMask;                                                                    // Cache of parsed text mask
        private string toolTip;                                                                     // Cache of parsed tooltip
        private string height;                                                                      // Cache of parsed height
        private string width;                                                                       // Cache of parsed width
        private bool StopProcessing = false;                                                        // True if an error has been trapped and rendering should be stopped
        private Panel mainPanel;
        private Panel readOnlyPanel;
        private string ErrMsg = "";                                                                 // HTML of the first trapped error



        /// <summary>
        /// The main ~ contructor checks to make sure that the license was validated properly
        /// </summary>
        public ActiveFieldControl() {
            try
            {
                if (!LicenseManager.Instance.ValidateKey("ActiveColPack"))
                {
                    throw new LicenseException("<strong><u>Your trial license has expired.</u> Please purchase a valid license from http://www.vendor.example/ if you wish to continue using this product.</strong>");
                }
            }
            catch (Exception e)
            {
                TrapError(e, true);
            }
        }

        protected string FieldIdSuffix {
            get {
                    if ((MyField.FieldIdSuffix == null) || (MyField.FieldIdSuffix == "")) {
                        return MyField.Id.ToString();
                    } else {
                        return MyField.FieldIdSuffix;
                    }
            }
        }

        protected string TextMask {
            get {
                    if (textMask == null) {
                        textMask = ArkContext.Instance.GetTransformedRoot(MyField.TextMask);
                    }
                    return textMask;
            }
        }

        protected string ToolTip {
            get {
                    if (toolTip == null) {
                        toolTip = ArkContext.Instance.GetTransformedRoot(MyField.ToolTip);
                    }
                    return toolTip;
            }
        }

        protected string Height {
            get {
                    if (height == null) {
                        height = ArkContext.Instance.GetTransformedRoot(MyField.MaxHeight);
                    }
                    return height;
            }
        }

        protected string Width {
            get {
                    if (width == null) {
                        width = ArkContext.Instance.GetTransformedRoot(MyField.MaxWidth);
                    }
                    return width;
            }
        }



        /// <summary>
        /// Renders the value of this field in the SPGrid
        /// </summary>
        /// <param name="output"></param>
        protected override void RenderFieldForDisplay(HtmlTextWriter output) {
            if (StopProcessing == true) { return; }
            try {
                  if ((ItemFieldValue == null) || (ItemFieldValue.ToString() == "")) { return; }
                  BusinessQueryValue bfv = new BusinessQueryValue(ItemFieldValue.ToString());
                  output.Write(bfv.DisplayValue);
            } catch (Exception e) {
                  TrapError(e, true);
            }
        }



        private ActiveField MyField {
            get {
                    return this.Field as ActiveField;
            }
        }

        /// <summary>
        /// Validates the value of this field
        /// </summary>
        public override void Validate() {
            if (StopProcessing == true) { return; }
            try {
                base.Validate();
                
                if (MyField.Required == true) {
                    if (MyField.DisplayType == "DropDown") {
                        if ((LookUpList.SelectedItem == null) || (LookUpList.SelectedValue == "")) { base.IsValid = false; }
                    }
                    if (MyField.DisplayType == "Checkboxes") {
                        if ((CheckBoxList.SelectedItem == null) || (CheckBoxList.SelectedValue == "")) { base.IsValid = false; }
                    }
                    if ((MyField.DisplayType == "RadioH") || (MyField.DisplayType == "RadioV")) {
                        if ((RadioList.SelectedItem == null) || (RadioList.SelectedValue == "")) { base.IsValid = false; }
                    }
                    if (MyField.DisplayType == "TextBox") {
                        if ((SimpleTextBox.Text == null) || (SimpleTextBox.Text == "")) { base.IsValid = false; }
                    }
                    if (MyField.DisplayType == "Date") {
                        if (DatePicker.IsNull == true) { base.IsValid = false; }
                    }
                    if (MyField.DisplayType == "Button") {
                        if ((SimpleButton.CommandArgument == null) || (SimpleButton.CommandArgument == "")) { base.IsValid = false; }
                    }
                    
                }

                if ((MyField.ValidationCondition != null) && (MyField.ValidationCondition != "")) {
                    string result = ArkContext.Instance.Validate(((BusinessQueryValue)Value).SavedValue, MyField.ValidationCondition);
                    if (result != null) {
                        base.IsValid = false;
                        if ((result == "Not a valid value") && (MyField.ValidationMessage != null) && (MyField.ValidationMessage != "")) {
                            result = MyField.ValidationMessage;
                        }
                        base.ErrorMessage = result;
                    }
                }

            } catch (Exception e) {
                  TrapError(e, true);
	    }
	}

        /// <summary>
        /// This property gets the value that is contained in this object and pushes it to the form as a string.
        /// </summary>
	public override object Value {
            get {
                if (StopProcessing == true) { return null; }
				try {
		            StringBuilder sb;
		            BusinessQueryValue newValue;

                    this.EnsureChildControls();
                    
                    newValue = new BusinessQueryValue();

                    // Build the new XML value
                    switch (MyField.DisplayType)
                    {
                        case ("Checkboxes"):
                            sb = new StringBuilder();
                            foreach (ListItem li in CheckBoxList.Items)
                            {
                                if (li.Selected)
                                {
                                    sb.Append("<option value='" + li.Value + "'>" + li.Text + "</option>");
                                }
                            }
                            if (CheckBoxList.Enabled != false) // Blank out invisible fields from returned values
                            {
                                newValue.SavedValue = "<select>" + sb.ToString() + "</select>";
                            }
                            break;
                        case ("RadioV"):
                        case ("RadioH"):
                            if ((RadioList.SelectedItem == null) || (RadioList.SelectedValue == "") || (RadioList.Enabled == false))
                            {
								return new BusinessQueryValue();
                            }
                            newValue.SavedValue = "<select><option value='" + RadioList.SelectedValue + "'>" + RadioList.SelectedItem.Text + "</option></select>";
                            break;
                        case ("TextBox"):
                            if (SimpleTextBox.Enabled != false) // Blank out invisible fields from returned values
                            {
                                newValue.SavedValue = SimpleTextBox.Text;
                            }
                            break;
                        case ("Date"):
                            if (DatePicker.Enabled != false) // Blank out invisible fields from returned values
                            {
                                if (DatePicker.IsNull == true)
                                {
                                    newValue.SavedValue = "";
                                }
                                else
                                {
                                    newValue.SavedValue = DatePicker.SelectedDate.ToLongDateString();
                                }
                            }
                            break;
                        case ("Button"):
                            if (SimpleButton.Enabled != false) // Blank out invisible fields from returned values
                            {
                                newValue.SavedValue = "<select><option value='" + SimpleButton.CommandArgument + "'>" + SimpleButton.Text + "</option></select>";
                            }
                            break;
                        case ("Raw"):       //Not allowed to enter values
                            newValue.SavedValue = "";
                            break;
                        default: // DropDown
                            if ((LookUpList.SelectedItem == null) || (LookUpList.SelectedValue == "") || (LookUpList.Enabled == false))
                            {
								return new BusinessQueryValue();
                            }
                            newValue.SavedValue = "<select><option value='" + LookUpList.SelectedValue + "'>" + LookUpList.SelectedItem.Text + "</option></select>";
                            break;
                    } // End of switch
		            
                    newValue.DisplayValue = MyField.GetFieldValueAsHtml(newValue);
                    
                    return newValue;
                    
				} catch (Exception e) {
                    TrapError(e, true);
                    return null;
				}
			}

			set {
                if (StopProcessing == true) { return; }
				try {
                    this.EnsureChildControls();

                    if (value == null) {
                        return;
                    } 
                   
				    XmlDocument x = new XmlDocument();
					BusinessQueryValue activeValue = new BusinessQueryValue(ItemFieldValue.ToString());
                    if (activeValue.SavedValue == "") { return; }
                    
					switch (MyField.DisplayType)
                    {
						case ("Checkboxes"):
							x.LoadXml(activeValue.SavedValue.Replace("&", "&amp;"));
							XmlNodeList xnl = x.SelectNodes("/select/option");
							foreach (XmlNode xn in xnl)
                            {
								ListItem li = CheckBoxList.Items.FindByValue(xn.Attributes["value"].Value);
                                if (li == null)
                                {
                                    CheckBoxList.Items.Add(new ListItem(xn.InnerText + " (INACTIVE)", xn.Attributes["value"].Value) { Selected = true });
                                }
                                else
                                {
                                    li.Selected = true;
                                }
							}
							break;
						case ("RadioV"):
                        case ("RadioH"):
							x.LoadXml(activeValue.SavedValue.Replace("&", "&amp;"));
							string strValue = x.SelectSingleNode("/select/option[1]").Attributes["value"].Value;
							RadioList.ClearSelection();
							ListItem li3 = RadioList.Items.FindByValue(strValue);
                            if (li3 == null)
                            {
                                RadioList.Items.Add(new ListItem(x.SelectSingleNode("/select/option[1]").InnerText + " (INACTIVE)", strValue) { Selected = true });
                            }
                            else
                            {
                                li3.Selected = true;
                            }
							break;
						case ("Button"):
							x.LoadXml(activeValue.SavedValue.Replace("&", "&amp;"));
							XmlNode xn_ = x.SelectSingleNode("/select/option[1]");
                            
                            if (xn_ != null) // Avoid a NullReferenceException crash on a null value
                            {
							    SimpleButton.CommandArgument = xn_.Attributes["value"].Value;
							    SimpleButton.Text = xn_.InnerText;
                            }   
							break;
						case ("TextBox"):
							SimpleTextBox.Text = activeValue.SavedValue;
							break;
						case ("Date"):
                            if ((activeValue.SavedValue == null) || (activeValue.SavedValue.ToString() == ""))
                            {
                                DatePicker.Clear();
                            }
                            else
                            {
                                DatePicker.SelectedDate = DateTime.Parse(activeValue.SavedValue);
                            }
							break;
						case ("DropDown"):
							x.LoadXml(activeValue.SavedValue.Replace("&", "&amp;"));
							string strValue2 = x.SelectSingleNode("/select/option[1]").Attributes["value"].Value;
                            string strText = x.SelectSingleNode("/select/option[1]").InnerText;
							LookUpList.ClearSelection();
							ListItem li2 = LookUpList.Items.FindByValue(strValue2);
                            if (li2 == null)
                            {
                                LookUpList.Items.Add(new ListItem(strText + " (INACTIVE)", strValue2) { Selected = true });
                            }
                            else
                            {
                                li2.Selected = true;
                            }
							break;
					}
                    HttpContext.Current.Session[FieldIdSuffix] = activeValue.SavedValue;
                } catch (Exception e) {
                    TrapError(new Exception("Unable to set value '" + this.ItemFieldValue + "' on field '" + Field.Title + "' (" + MyField.DisplayType + "): " + e.Message + "."), true);
				}
			}
	    }


        public override void Focus() {
            if (StopProcessing == true) { return; }
			try {
                this.EnsureChildControls();

                // Do not edit values for which edits are not allowed.
                string strAllowEdit = ArkContext.Instance.GetTransformedRoot(MyField.AllowEdit).Trim();
                if ((strAllowEdit == "immutable") || (strAllowEdit == "readonly") || (strAllowEdit == "invisible") || (strAllowEdit == "hidden")) { return; }
                
                switch (MyField.DisplayType)
				{
					case ("Raw"):
						break;
					case ("Checkboxes"):
					    CheckBoxList.Focus();
						break;
					case ("RadioV"):
                    case ("RadioH"):
						RadioList.Focus();
						break;
					case ("TextBox"):
						SimpleTextBox.Focus();
						break;
					case ("Date"):						
						DatePicker.Focus();
						break;
                    case ("Button"):						
						SimpleButton.Focus();
						break;
					case ("DropDown"):
						LookUpList.Focus();
						break;                    
				}
            } catch (Exception e)  {
			    TrapError(e, true);
			}
		}

	    protected override void CreateChildControls() {
            if (StopProcessing == true) { return; }
			try {
                base.CreateChildControls();
   	            
                WebServiceURL = MyField.WebServiceURL;
                ParsedWebServiceURL = ArkContext.Instance.GetTransformedRoot(WebServiceURL);
                
                if (Field == null)
                {
                    return;
                }

                if (ControlMode == SPControlMode.Display)
                {
                    return;
                }

                switch (MyField.DisplayType)
                {
			        case ("Checkboxes"):            //2
    	                CreateCheckboxes();
                        PopulateList(CheckBoxList.Items, false);
                        break;
                    case ("RadioV"):                //3, 4
                    case ("RadioH"):
    	                CreateRadio();
                        PopulateList(RadioList.Items, false);
                        break;
                    case ("TextBox"):               //5
                        CreateTextBox();
                        break;
			        case ("Button"):
                        CreateButton();                    
                        break;
                    case ("Raw"):
                        CreateRawLabel();
                        break;
                    case ("Date"):
                        CreateDatePicker();
                        break;
                    case ("DropDown"):               //1 DropDown
                        CreateDropDown();
                        PopulateList(LookUpList.Items, true);                    
                        break;
                }
                this.Load += new EventHandler(ActiveFieldControl_Load);
            } catch (Exception e) {
			    TrapError(e, true);
			}
        }

        protected void DisplayError(HtmlTextWriter output)
        {
            try
            {
                if ((ErrMsg != null) && (ErrMsg.Trim() != ""))
                {
                    output.Write("<strong>An error has occurred</strong><br />" + ErrMsg);
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// The actual renderer
        /// </summary>
        /// <param name="output"></param>
	    protected override void Render(HtmlTextWriter output) {
            if (StopProcessing == true) { DisplayError(output); return; }
            try {

                // If we're displaying an edit control and typeahead is on...
                if (ControlMode != SPControlMode.Display)
                {
                    if ((MyField.TypeAhead == "True") && (MyField.DisplayType == "TextBox") && (Height != ""))
                    {
                        // Build the typeahead list
                        string typeAheadScript = "";
                        int taCounter = 0;
                        Hashtable taAdded = new Hashtable();
                        foreach (SPListItem item in List.Items)
                        {
                            string taString = (item[Field.Id] == null) ? null : new BusinessQueryValue(item[Field.Id].ToString()).SavedValue;

                            if (taString != null)
                            {
                                foreach (string taValue in taString.Split('\n'))
                                {
                                    string taTrimmedValue = taValue.Trim();
                                    if (taAdded[taTrimmedValue] == null)
                                    {
                                        typeAheadScript = typeAheadScript + "document.getElementById('" + SimpleTextBox.ClientID + "').typeahead[" + taCounter + "] = '" + HttpUtility.JavaScriptStringEncode(taTrimmedValue) + "';";
                                        taAdded[taTrimmedValue] = true;
                                        taCounter++;
                                    }
                                }
                            }
                        }

                        // Add the script to the page to "turn on" the control
                        MainPanel.Controls.Add(new System.Web.UI.LiteralControl(@"
<div id='promptdiv_" + SimpleTextBox.ClientID + @"'>
</div>
<script language='javascript'>
document.getElementById('" + SimpleTextBox.ClientID + @"').onkeyup = function() {
    TypeAhead(
        document.getElementById('" + SimpleTextBox.ClientID + @"'),
        document.getElementById('promptdiv_" + SimpleTextBox.ClientID + @"')
    );
}
document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead = new Array();
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[0] = 'Bank of New York';
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[1] = 'Bank of New Jersey';
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[2] = 'Bank of California';
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[3] = 'Bank of Canada';
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[4] = 'ABC Inc';
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[5] = 'ABC';
//document.getElementById('" + SimpleTextBox.ClientID + @"').typeahead[6] = 'ABC Corp';
" + typeAheadScript + @"
</script>
                ")); 
                    }
                }

                
                if ((MyField.DynamicLabel != null) && (MyField.DynamicLabel != ""))
                {
                    // Aggresively finds field row and changes its label if a dynamic label is present.
                    MainPanel.Controls.Add(new System.Web.UI.LiteralControl(@"
<div style='display: none;' id='BaseAnchor_" + MyField.PropertyID + "_" + MyField.InternalName + @"'></div>
<script language='javascript'>
function findParentTag(base, tagName) {
  if (base.tagName == tagName) {
    return base;
  } else {
    if (base.parentNode === undefined || base.parentNode == null) {
      return null;
    } else {
      return findParentTag(base.parentNode, tagName);
    }
  }
}
var row = findParentTag(document.getElementById('BaseAnchor_" + MyField.PropertyID + "_" + MyField.InternalName + @"'), 'TR');
//removeChildrenFromNode(row.children[0]);
//row.children[0].style.display = 'none';
row.children[0].innerHTML = '" + HttpUtility.JavaScriptStringEncode(ArkContext.Instance.GetTransformedRoot(MyField.DynamicLabel)) + @"';
</script>
                ")); 
                }

                // Do not edit values for which edits are not allowed.
                if (ControlMode != SPControlMode.Display) {                
                    string strAllowEdit = ArkContext.Instance.GetTransformedRoot(MyField.AllowEdit).Trim();
                    if ((strAllowEdit == "readonly") || (strAllowEdit == "immutable")) {
                        if (MyField.DisplayType != "Raw") {
                            MainPanel.Style["display"] = "none";
                            System.Web.UI.WebControls.Label myLabel;
                            myLabel = new System.Web.UI.WebControls.Label();
                            myLabel.Text = ((BusinessQueryValue)Value).DisplayValue;
                            ReadOnlyPanel.Controls.Add(myLabel);
                        }
                    }
                    if (strAllowEdit == "invisible") {
                        MainPanel.Style["display"] = "none";
                    }
                    if (strAllowEdit == "hidden") {
                        MainPanel.Style["display"] = "none";
                        MainPanel.Controls.Add(new System.Web.UI.LiteralControl(@"
<div style='display: none;' id='BaseAnchor_" + MyField.PropertyID + "_" + MyField.InternalName + @"'></div>
<script language='javascript'>
function findParentTag(base, tagName) {
  if (base.tagName == tagName) {
    return base;
  } else {
    if (base.parentNode === undefined || base.parentNode == null) {
      return null;
    } else {
      return findParentTag(base.parentNode, tagName);
    }
  }
}
var row = findParentTag(document.getElementById('BaseAnchor_" + MyField.PropertyID + "_" + MyField.InternalName + @"'), 'TR');
row.style.display = 'none';
</script>
                ")); 
                    }
                }
                
                base.Render(output);
                
            } catch (Exception e) {
	            TrapError(e, true);
			}
            
	    DisplayError(output);
	}

    private void ActiveFieldControl_Load(object sender, EventArgs e)
    {
        if (StopProcessing == true) { return; }
        try
        {
            base.OnPreRender(e);
            if (MyField.DisplayType == "Date")
            {
                return;
            }
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            string newValue = GetNewDefaultValue();
            if (newValue == "") {
                switch (MyField.DisplayType)
                {
                    case ("Raw"):
                        break;
                    case ("Checkboxes"):
                        CheckBoxList.ClearSelection();
                        break;
                    case ("RadioV"):
                    case ("RadioH"):
                        RadioList.ClearSelection();
                        break;
                    case ("Button"):
                        SimpleButton.Text = newValue;
                        SimpleButton.CommandArgument = newValue;
                        break;
                    case ("TextBox"):
                        SimpleTextBox.Text = newValue;
                        break;
                    case ("Date"):
                        if ((newValue == null) || (newValue == ""))
                        {
                            DatePicker.Clear();
                        }
                        else
                        {
                            DatePicker.SelectedDate = DateTime.Parse(newValue.ToString());
                        }
                        break;
                    case ("DropDown"):
                        LookUpList.ClearSelection();
                        break;

                }
            } else if (newValue != null) {
                switch (MyField.DisplayType)
                {
                    case ("Raw"):
                        break;
                    case ("Checkboxes"):
                        CheckBoxList.ClearSelection();
                        ListItem li = CheckBoxList.Items.FindByValue(newValue);
                        if (li == null)
                        {
                            throw new Exception("Cannot find new default value '" + newValue + "' in field '" + Field.Title + "'");
                        }
                        li.Selected = true;
                        break;
                    case ("RadioV"):
                    case ("RadioH"):
                        RadioList.ClearSelection();
                        ListItem li_ = RadioList.Items.FindByValue(newValue);
                        if (li_ == null)
                        {
                            throw new Exception("Cannot find new default value '" + newValue + "' in field '" + Field.Title + "'");
                        }
                        li_.Selected = true;
                        break;
                    case ("Button"):
                        SimpleButton.Text = newValue;
                        SimpleButton.CommandArgument = newValue;
                        break;
                    case ("TextBox"):
                        SimpleTextBox.Text = newValue;
                        break;
                    case ("Date"):
                        if ((newValue == null) || (newValue == ""))
                        {
                            DatePicker.Clear();
                        }
                        else
                        {
                            DatePicker.SelectedDate = DateTime.Parse(newValue.ToString());
                        }
                        break;
                    case ("DropDown"):
                        LookUpList.ClearSelection();
                        ListItem li2 = LookUpList.Items.FindByValue(newValue);
                        if (li2 == null)
                        {
                            throw new Exception("Cannot find new default value '" + newValue + "' in field '" + Field.Title + "'");
                        }
                        li2.Selected = true;
                        break;

                }
            }

            if (MyField.CoverPageOnPostBack == "True") {
                switch (MyField.DisplayType) {
                    case ("Raw"): 
                        break;
				    case ("Checkboxes"):
					    foreach (ListItem li in CheckBoxList.Items) {
						    if (li.Attributes["onclick"] == null) {
							    li.Attributes["onclick"] = "CoverPageOnPostBack(this);";
						    } else {
                                li.Attributes.Add("onclick", li.Attributes["onclick"] + "CoverPageOnPostBack(this);");
						    }
					    }
					    break;
				    case ("RadioV"):
                    case ("RadioH"):
					    foreach (ListItem li in RadioList.Items) {
						    if (li.Attributes["onclick"] == null) {
							    li.Attributes["onclick"] = "CoverPageOnPostBack(this);";
						    } else {
                                li.Attributes.Add("onclick", li.Attributes["onclick"] + "CoverPageOnPostBack(this);");
						    }
					    }
					    break;
                    case ("Button"): 
						if (SimpleButton.Attributes["onclick"] == null)  {
							SimpleButton.Attributes["onclick"] = "CoverPageOnPostBack(this);";
						} else {
                            SimpleButton.Attributes.Add("onclick", SimpleButton.Attributes["onclick"] + "CoverPageOnPostBack(this);");
						}
					    break;
				    case ("DropDown"):
						if (LookUpList.Attributes["onchange"] == null)  {
							LookUpList.Attributes["onchange"] = "CoverPageOnPostBack(this);";
						} else {
                            LookUpList.Attributes.Add("onchange", LookUpList.Attributes["onchange"] + "CoverPageOnPostBack(this);");
						}
					    break;
                }
            }

            HttpContext.Current.Session[FieldIdSuffix] = ((BusinessQueryValue)Value).SavedValue;
            
            string NewWebServiceURL = ArkContext.Instance.GetTransformedRoot(MyField.WebServiceURL);
            if (NewWebServiceURL != ParsedWebServiceURL) {
                WebServiceURL = NewWebServiceURL;

                switch (MyField.DisplayType) {
                    case ("Checkboxes"):
                        PopulateList(CheckBoxList.Items, false);
                        break;
                    case ("RadioV"):
                    case ("RadioH"):
                        PopulateList(RadioList.Items, false);
                        break;
				    case ("DropDown"):
						PopulateList(LookUpList.Items, true);
                        break;
                 }
            }

            
	    } catch (Exception ex) {
            TrapError(ex, true);
        }
    }

        /// <summary>
        /// Creates a drop down control based on a feed or XML text.
        /// </summary>

        protected void CreateDropDown() {

            LookUpList = new DropDownList();
            LookUpList.TabIndex = this.TabIndex;
            LookUpList.CssClass = this.CssClass;
            LookUpList.ToolTip = ToolTip;
            LookUpList.AutoPostBack = MyField.AutoPostBack == "True";
            LookUpList.ID = FieldIdSuffix;
			LookUpList.EnableViewState = false;

            if (Width != "") {
                LookUpList.Width = Unit.Parse(Width);
            }

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<table border='0' cellspacing='0' cellpadding='0' width='100%'><tr><td style='vertical-align: top;'>"));
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<DIV style='OVERFLOW-Y:scroll; " + ((Height == "") ? "" : "height: " + Height + "; ") + "'>"));
            
            MainPanel.Controls.Add(LookUpList);
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</DIV>"));
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</td><td style='text-align: right; vertical-align: top; width: 1px; padding-left: 5px;'><nobr>"));

            if (MyField.AllowFilter == "default") {
                MainPanel.Controls.Add(new System.Web.UI.LiteralControl(@"
                <a href='javascript:void(0);' onclick='FilterDropDown(this.parentNode.parentNode.parentNode.parentNode.parentNode);'><img alt='Filter this list' align='absmiddle' border='0' src='/_layouts/images/filter.gif' /></a>
                <a href='javascript:void(0);' onclick='FilterDropDown(this.parentNode.parentNode.parentNode.parentNode.parentNode, """");' style='margin-left: 3px;'><img alt='Remove filter / show all values' align='absmiddle' border='0' src='/_layouts/images/filteroff.gif' /></a>
                "));
            }

            if ((MyField.Help != null) && (MyField.Help != "")) {
                MainPanel.Controls.Add(GetHelpControl(MyField.Help));
			}
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</nobr></td></tr></table>"));
        }

        /// <summary>
        /// Creates a text box control or a masked text box control if input value mask is set.
        /// </summary>
        protected void CreateTextBox() {
            if (TextMask == "") {
                SimpleTextBox = new TextBox();
                SimpleTextBox.TabIndex = this.TabIndex;
                SimpleTextBox.CssClass = this.CssClass;
                SimpleTextBox.ToolTip = ToolTip;
                SimpleTextBox.AutoPostBack = MyField.AutoPostBack == "True";
                SimpleTextBox.ID = FieldIdSuffix;
				SimpleTextBox.EnableViewState = false;
			} else {
                SimpleTextBox = new MaskedTextBox();
                SimpleTextBox.TabIndex = this.TabIndex;
                SimpleTextBox.CssClass = this.CssClass;
                SimpleTextBox.ToolTip = ToolTip;
                SimpleTextBox.AutoPostBack = MyField.AutoPostBack == "True";
                SimpleTextBox.ID = FieldIdSuffix;
				SimpleTextBox.EnableViewState = false;
                ((MaskedTextBox)SimpleTextBox).Mask = TextMask;
            }

            if (Height != "") {
                SimpleTextBox.Height = Unit.Parse(Height);
                SimpleTextBox.Wrap = true;
                SimpleTextBox.TextMode = TextBoxMode.MultiLine;
            }

            if (Width != "") {
                SimpleTextBox.Width = Unit.Parse(Width);
            }
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<table border='0' cellspacing='0' cellpadding='0' width='100%'><tr><td style='vertical-align: top;'>"));
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<DIV>"));
            
            MainPanel.Controls.Add(SimpleTextBox);

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</DIV>"));
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</td><td style='text-align: right; vertical-align: top; width: 1px; padding-left: 5px;'><nobr>"));
            
            if ((MyField.Help != null) && (MyField.Help != "")) {
                MainPanel.Controls.Add(GetHelpControl(MyField.Help));
            }

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</nobr></td></tr></table>"));
        }
            
		/// <summary>
		/// Creates the date picker control
		/// </summary>
        
		protected void CreateDatePicker() {

            DatePicker = new BDPLite();
            DatePicker.TabIndex = this.TabIndex;
            DatePicker.CssClass = this.CssClass;
            DatePicker.ToolTip = ToolTip;
            DatePicker.ID = FieldIdSuffix;
			DatePicker.EnableViewState = false;

			if (Width != "") {
                DatePicker.Width = Unit.Parse(Width);
			}
			if (Height != "") {
                DatePicker.Height = Unit.Parse(Height);
            }

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<table border='0' cellspacing='0' cellpadding='0' width='100%'><tr><td style='vertical-align: top;'>"));
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<DIV>"));
            
            MainPanel.Controls.Add(DatePicker);

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</DIV>"));
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</td><td style='text-align: right; vertical-align: top; width: 1px; padding-left: 5px;'><nobr>"));
            
            if ((MyField.Help != null) && (MyField.Help != "")) {
                MainPanel.Controls.Add(GetHelpControl(MyField.Help));
			}
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</nobr></td></tr></table>"));
        }

        /// <summary>
        /// Creates a button with changeable text based on a call to a web service
        /// </summary>
		protected void CreateButton() {

            this.SimpleButton = new Button();
            this.SimpleButton.TabIndex = this.TabIndex;
            this.SimpleButton.CssClass = this.CssClass;
            this.SimpleButton.ToolTip = ToolTip;
            this.SimpleButton.ID = this.FieldIdSuffix;
			this.SimpleButton.EnableViewState = false;
            this.SimpleButton.UseSubmitBehavior = false;
			this.SimpleButton.CausesValidation = false;
            this.SimpleButton.Command += new CommandEventHandler(SimpleButton_Command);

            if ((Item.ID <= 0) && (Page.IsPostBack == false)) {
                HttpContext.Current.Session[FieldIdSuffix] = null;
            }

            if ((HttpContext.Current.Session[FieldIdSuffix] != null) && (HttpContext.Current.Session[FieldIdSuffix].ToString() != "")) {
                XmlDocument x = new XmlDocument();

                try {
				    x.LoadXml(HttpContext.Current.Session[FieldIdSuffix].ToString());
				} catch {
				    throw new Exception("Unable to parse the following XML value: " + HttpContext.Current.Session[FieldIdSuffix].ToString());
				}
                XmlNode xn = x.SelectSingleNode("/select/option");
                SimpleButton.CommandArgument = xn.Attributes["value"].Value;
                SimpleButton.Text = xn.InnerText;
            } else {
                XmlNode xn = GetNextElementInFeed(null);
                if (xn != null) {
                    SimpleButton.CommandArgument = xn.Attributes["value"].Value;
                    SimpleButton.Text = xn.InnerText;
                }
            }

            if (Height != "") {
                SimpleButton.Height = Unit.Parse(Height);
            }

            if (Width != "") {
                SimpleButton.Width = Unit.Parse(Width);
            }

            MainPanel.Controls.Add(SimpleButton);
        }


		
        /// <summary>
        /// Creates a Raw label control based on a feed or XML text.
        /// </summary>
        protected void CreateRawLabel() {
			
			Label lbl;
		
			lbl= new Label();
            lbl.TabIndex = this.TabIndex;
            lbl.CssClass = this.CssClass;
            lbl.ToolTip = ToolTip;
            lbl.ID = this.FieldIdSuffix;
			lbl.EnableViewState = false;
			
			lbl.Text = ExecuteFeed();
			
			MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<DIV style='OVERFLOW-Y:scroll; " + ((Height == "") ? "" : "height: " + Height + "; ") + ((Width == "") ? "" : "width: " + Width + "; ") + "'>"));
            
			MainPanel.Controls.Add(lbl);

			MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</DIV>"));
        }

        /// <summary>
        /// Handles the behavior when to move to the "next" button CommandArgument
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleButton_Command(object sender, CommandEventArgs e) {
            if (StopProcessing == true) { return; }
            try {
                if ((HttpContext.Current.Session[FieldIdSuffix] != null) && (HttpContext.Current.Session[FieldIdSuffix].ToString() != "")) {
                    XmlDocument x = new XmlDocument();
                    x.LoadXml(HttpContext.Current.Session[FieldIdSuffix].ToString());
                    string value = x.SelectSingleNode("/select/option/@value").Value;
                    XmlNode xn = GetNextElementInFeed(value);
                    if ((xn != null) && (xn.Attributes["value"] != null)) {
                        SimpleButton.CommandArgument = xn.Attributes["value"].Value;
                        SimpleButton.Text = xn.InnerText;
                    }
                    HttpContext.Current.Session[FieldIdSuffix] = ((BusinessQueryValue)Value).SavedValue;
                }
            } catch (Exception ex) {
                TrapError(ex, true);
            }
        }

        /// <summary>
        /// Creates a radio control, either vertical or horizontal, based on a feed or an XML text.
        /// </summary>
        protected void CreateRadio() {
            RadioList = new RadioButtonList();
            RadioList.TabIndex = this.TabIndex;
            RadioList.CssClass = this.CssClass;
            RadioList.ToolTip = ToolTip;
            RadioList.AutoPostBack = MyField.AutoPostBack == "True";
            RadioList.ID = FieldIdSuffix;
			RadioList.EnableViewState = false;
            
            if ((MyField.DisplayType) == "RadioH") {
                RadioList.RepeatDirection = RepeatDirection.Horizontal;
                RadioList.Attributes["width"] = "100%";
            }

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<table border='0' cellspacing='0' cellpadding='0' width='100%'><tr><td style='vertical-align: top;'>"));
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<DIV style='OVERFLOW-Y:scroll; " + ((Height == "") ? "" : "height: " + Height + "; ") + ((Width == "") ? "" : "width: " + Width + "; ") + "'>"));
            
            MainPanel.Controls.Add(RadioList);
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</DIV>"));
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</td><td style='text-align: right; vertical-align: top; width: 1px; padding-left: 5px;'><nobr>"));

            if (MyField.AllowFilter == "default") {
                MainPanel.Controls.Add(new System.Web.UI.LiteralControl(@"
                <a href='javascript:void(0);' onclick='FilterCheckboxes(this.parentNode.parentNode.parentNode.parentNode.parentNode);'><img alt='Filter this list' align='absmiddle' border='0' src='/_layouts/images/filter.gif' /></a><br />
                <a href='javascript:void(0);' onclick='FilterCheckboxes(this.parentNode.parentNode.parentNode.parentNode.parentNode, """");' style='margin-left: 3px;'><img alt='Remove filter / show all values' align='absmiddle' border='0' src='/_layouts/images/filteroff.gif' /></a><br />
                "));
            }

            if ((MyField.Help != null) && (MyField.Help != "")) {
    		    MainPanel.Controls.Add(GetHelpControl(MyField.Help));
			}
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</nobr></td></tr></table>"));
		}

        /// <summary>
        /// The main panel that has all the controls inside of a span
        /// </summary>

		protected System.Web.UI.WebControls.Panel MainPanel {
			get {
				if (this.mainPanel == null) {
					this.mainPanel = (System.Web.UI.WebControls.Panel)this.TemplateContainer.FindControl("MainPanel");
				}
                return this.mainPanel;
			}
		}

        /// <summary>
        /// If the control is set to readonly, just make sure it doesn't temper with
        /// anything by rendering as Raw.
        /// </summary>
		protected System.Web.UI.WebControls.Panel ReadOnlyPanel {
			get {
				if (this.readOnlyPanel== null) {
					this.readOnlyPanel = 
						(System.Web.UI.WebControls.Panel)this.TemplateContainer.FindControl("ReadOnlyPanel");
				}
				return this.readOnlyPanel;
			}
		}
        
        // The post back rebuilds the list without an INACTIVE choice; .NET ignores its posted index, Mono's CheckBoxList throws on it
        class PostedCheckBoxList : CheckBoxList {
            protected override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection) {
                int index;
                return (int.TryParse(postDataKey.Substring(postDataKey.LastIndexOf('$') + 1), out index) && index >= Items.Count) ? false : base.LoadPostData(postDataKey, postCollection);
            }
        }

        /// <summary>
        /// Creates a checkbox list based on a feed or an XML text.
        /// </summary>
        protected void CreateCheckboxes() {
            CheckBoxList = new PostedCheckBoxList();
            CheckBoxList.TabIndex = this.TabIndex;
            CheckBoxList.CssClass = this.CssClass;
            CheckBoxList.ToolTip = ToolTip;
            CheckBoxList.AutoPostBack = MyField.AutoPostBack == "True";
            CheckBoxList.ID = FieldIdSuffix;
			CheckBoxList.EnableViewState = false;

            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<table border='0' cellspacing='0' cellpadding='0' width='100%'><tr><td style='vertical-align: top;'>"));
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("<DIV style='OVERFLOW-Y:scroll; " + ((Height == "") ? "" : "height: " + Height + "; ") + ((Width == "") ? "" : "width: " + Width + "; ") + "'>"));
            MainPanel.Controls.Add(CheckBoxList);
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</DIV>"));
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</td><td style='text-align: right; vertical-align: top; width: 1px; padding-left: 5px;'><nobr>"));

            if (MyField.AllowFilter == "default") {
                MainPanel.Controls.Add(new System.Web.UI.LiteralControl(@"
                <a href='javascript:void(0);' onclick='FilterCheckboxes(this.parentNode.parentNode.parentNode.parentNode.parentNode);'><img alt='Filter this list' align='absmiddle' border='0' src='/_layouts/images/filter.gif' /></a><br />
                <a href='javascript:void(0);' onclick='FilterCheckboxes(this.parentNode.parentNode.parentNode.parentNode.parentNode, """");' style='margin-left: 3px;'><img alt='Remove filter / show all values' align='absmiddle' border='0' src='/_layouts/images/filteroff.gif' /></a><br />
                "));
            }

            if ((MyField.Help != null) && (MyField.Help != "")) {
                MainPanel.Controls.Add(GetHelpControl(MyField.Help));
			}
            
            MainPanel.Controls.Add(new System.Web.UI.LiteralControl("</nobr></td></tr></table>"));
        }
        
        #region XML Feed Management Procedures

        /// <summary>
        /// Executes the feed from the XSLT Field UI attribute, or from the method argument
        /// </summary>
        /// <returns>An XMLized rowset</returns>
        protected string ExecuteFeed() {
            string newWebServiceURL = ArkContext.Instance.GetTransformedRoot(this.WebServiceURL);                 
            string returnFeed = "";
            
            switch (MyField.DataSourceType) {
                case ("sql"):
                    StringBuilder sb = new StringBuilder();
                    OdbcConnection cn;
                    OdbcCommand cmd;
                    OdbcDataReader dr;
			        using (cn = new OdbcConnection(MyField.SQLConnectionString)) {
                        cn.Open();
                        cmd = cn.CreateCommand();
                        cmd.CommandText = MyField.SQLQuery;
                        dr = cmd.ExecuteReader();
                        if ((MyField.XSLT == null) || (MyField.XSLT == "")) {
                            while(dr.Read()) {
							    sb.Append("<option value='" + System.Security.SecurityElement.Escape(dr.GetString(0)) + "'>" + System.Security.SecurityElement.Escape(dr.GetString(1)) + "</option>");
						    }
						    returnFeed = "<select>" +sb.ToString() + "</select>";
					    } else {
						    while(dr.Read()) {
					            sb.Append("<row>");
							    for (int i = 0; i <= dr.FieldCount - 1; i++) {
							        sb.Append("<field name='" + dr.GetName(i) + "'>" + System.Security.SecurityElement.Escape(dr.GetString(i)) + "</field>");
							    }
					            sb.Append("</row>");
						    }
						    returnFeed = ArkContext.Instance.Transform("<rowset>" + sb.ToString() + "</rowset>", MyField.XSLT);
					    }
					    cn.Close();
                    }
                    break;
                case ("xml"):
                    if ((newWebServiceURL == null) || (newWebServiceURL == "")) {
                        returnFeed = ArkContext.Instance.GetTransformedRoot(MyField.XSLT);
                    } else {
                        string uniqueFieldID = Field.Id + "_" + newWebServiceURL;
                        
                        if (Page.Cache[uniqueFieldID] == null) {
                            try {
                                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(newWebServiceURL);
                                myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                                myWebRequest.Method = "GET";
                                using (HttpWebResponse myWebResponse = (HttpWebResponse)myWebRequest.GetResponse()) {
                                    System.IO.StreamReader sr = new System.IO.StreamReader(myWebResponse.GetResponseStream());
                                    returnFeed = sr.ReadToEnd();
                                }
                                Page.Cache[uniqueFieldID] = returnFeed;
                                returnFeed = ArkContext.Instance.Transform(returnFeed, MyField.XSLT);
                            } catch {
                                returnFeed = ArkContext.Instance.GetTransformedRoot(MyField.XSLT);
                            }
                        } else {
                            returnFeed = ArkContext.Instance.Transform(Page.Cache[uniqueFieldID] as string, MyField.XSLT);
                        }
                    }
                    break;
            }

            return returnFeed;            
        }


        /// <summary>
        /// Populates the items into the drop-down, check, or radio list.
        /// </summary>
        /// <param name="Items">The controls items collection</param>
        /// <param name="AddBlank">When true it will add a blank line at the start</param>
        private void PopulateList(ListItemCollection Items, bool AddBlank) {
            XmlDocument x = new XmlDocument();
            x.XmlResolver = null;
            x.LoadXml(ExecuteFeed());
            XmlNodeList xnl = x.SelectNodes("/select/option");
            Items.Clear();

            if (AddBlank == true) {
                Items.Add("");
            }

            foreach (XmlNode xn in xnl) {
                if ((xn.Attributes["value"] != null) && (xn.InnerText != null)) {
                    Items.Add(new ListItem(xn.InnerText, xn.Attributes["value"].Value));
                }
            }
        }

        /// <summary>
        /// Gets the next option in an XmlNodeList
        /// </summary>
        /// <param name="CurrentValue">Customizes the behavior, pass value if using in a button input type, and null if not</param>
        /// <returns></returns>
        private XmlNode GetNextElementInFeed(string CurrentValue) {
            // CurrentValue == null if dartboard; button types need to track the last value displayed.
            string feed = ExecuteFeed();
            if ((feed == null) || (feed == "")) {
                return null;
            }

            XmlDocument x = new XmlDocument();
            x.XmlResolver = null;
            x.LoadXml(feed);
            XmlNode returnNode;
            if (CurrentValue == null) {
                returnNode = x.SelectSingleNode("/select/option[1]");
            } else {
                returnNode = x.SelectSingleNode("/select/option[@value = concat('" + CurrentValue.Replace("'", "', \"'\", '") + "', '')]/following-sibling::option[1]");
            }
            if (returnNode == null) {
                if (CurrentValue == null) {
                    return null;
                } else {
                    return GetNextElementInFeed(null);
                }
            }
            return returnNode;
        }
        #endregion                

        protected string GetNewDefaultValue() {
        	if ((MyField.DefaultValueURL == null) || (MyField.DefaultValueURL == "")) {
        		if ((MyField.DefaultValueXSL == null) || (MyField.DefaultValueXSL == "")) {
        			return null;
        		}
        	}
        	string realDefaultValueURL = ArkContext.Instance.GetTransformedRoot(MyField.DefaultValueURL);
            string strAllowEdit = ArkContext.Instance.GetTransformedRoot(MyField.AllowEdit).Trim();
            if (strAllowEdit != "immutable") {
                if  (
                         (
                             (MyField.OverwritePolicy == "WhenChanged") && 
                             (realDefaultValueURL != this.ViewState[UniqueFieldID + "_DefaultValueURL"] as string)
                         ) ||
                         (MyField.OverwritePolicy == "Always")   ||
                         (MyField.OverwritePolicy == "WhenChangedValue") ||
                         ((Page.IsPostBack == false) && (ItemId < 1))
                    ) {
                    string returnDefaultValue = ""; // Form.aspx and itemForm.aspx don't allow default values to be null.
                    if ((realDefaultValueURL == null) || (realDefaultValueURL == "")) {
                        returnDefaultValue = ArkContext.Instance.GetTransformedRoot(MyField.DefaultValueXSL);
                    } else {
                        try {
                            HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(realDefaultValueURL);
                            myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                            myWebRequest.Method = "GET";
                            using (HttpWebResponse myWebResponse = (HttpWebResponse)myWebRequest.GetResponse()) {
                                System.IO.StreamReader sr = new System.IO.StreamReader(myWebResponse.GetResponseStream());
                                if ((MyField.DefaultValueXSL != null) && (MyField.DefaultValueXSL != "")) {
                                    returnDefaultValue = ArkContext.Instance.Transform(sr.ReadToEnd(), MyField.DefaultValueXSL);
                                } else {
                                    returnDefaultValue = sr.ReadToEnd();
                                }
                            }
                        } catch {
                            return null;
                        }
                    }
                    if (MyField.OverwritePolicy == "WhenChangedValue") {
                        if (returnDefaultValue != this.ViewState[UniqueFieldID + "_DefaultValue"] as string) {
                            this.ViewState[UniqueFieldID + "_DefaultValue"] = returnDefaultValue;
                            this.ViewState[UniqueFieldID + "_DefaultValueURL"] = realDefaultValueURL;
                            return returnDefaultValue;
                        }
                    } else {
                        this.ViewState[UniqueFieldID + "_DefaultValue"] = returnDefaultValue;
                        this.ViewState[UniqueFieldID + "_DefaultValueURL"] = realDefaultValueURL;
                        return returnDefaultValue;
                    }
                }
            }
            return null;
        }

        public string UniqueFieldID {
            get {
               return Field.Id.ToString("N") + "_" + ListItem.ID;
            }
        }
        
        public System.Web.UI.Control GetHelpControl(string HelpXSL) {
            string GeneratedValue = ArkContext.Instance.GetTransformedRoot(HelpXSL);
            return new System.Web.UI.LiteralControl(@"
<a href='javascript:void(0)' alt='" + SPHttpUtility.HtmlEncode(GeneratedValue) + @"' onclick='alert(""" + HttpUtility.JavaScriptStringEncode(GeneratedValue) + @""");'><img alt='" + SPHttpUtility.HtmlEncode(GeneratedValue) + @"' align='absmiddle' border='0' src='/_layouts/images/hhelp.gif' /></a>
            ");
        }

        protected void TrapError(Exception ex, bool StopProcessing) {
            this.StopProcessing = StopProcessing;
            if (ErrMsg == "") {
                ErrMsg = GetExceptionHtml(ex);
            }
        }

        protected string GetExceptionHtml(Exception ex) {
            if (ex == null) { return ""; }
            return 
                "<b>Error:</b> <div>" + (ex is LicenseException ? ex.Message : SPHttpUtility.HtmlEncode(ex.Message)).Replace("\n", "<br />\n") + "</div>" +
                "<div style='border-bottom: solid 1px #000000; padding-left: 20px;'>" + SPHttpUtility.HtmlEncode(ex.StackTrace ?? "").Replace("\n", "<br />\n") + "</div>" +
                "\n" + GetExceptionHtml(ex.InnerException) + "<br />";
        }



    } // Class end
    #endregion
} // End of namespace
