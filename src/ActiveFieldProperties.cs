/*
 * Builds and runs the settings editor for an ActiveField column in SharePoint, implementing the
 * field-editor contract so the same panel both shows and saves the column's options.
 * CreateChildControls writes client script, four collapsible sections of radio buttons, checkboxes
 * and text boxes, and a final script call into MainPanel, storing each created control in a field.
 * InitializeWithField then copies the column's stored strings into those controls on the first
 * request, and OnSaveChange turns the controls back into strings on save. In the browser,
 * EnableDisableFields hides rows that do not apply to the chosen display type and data source.
 * Per-field link buttons post back to fill in a starter template or re-indent XML text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Xml;
using System.IO;


namespace GalvoRix
{
    /// <summary>
    /// Serves as the field editor for ActiveField columns: SharePoint reads DisplayAsNewSection,
    /// calls InitializeWithField to load the column's values and calls OnSaveChange to write them
    /// back. All child controls are built in code rather than declared in markup, so every control
    /// field below stays null until CreateChildControls has run.
    /// </summary>
    public class ActiveFieldProperties : System.Web.UI.UserControl, Microsoft.SharePoint.WebControls.IFieldEditor
    {
        
        /// <summary>
        /// Container that receives every literal and control this class creates; it must already be
        /// set when CreateChildControls runs, because every Add method writes into it.
        /// </summary>
        protected Panel MainPanel;
        /// <summary>
        /// Each control field is assigned by an Add helper or by the return value of
        /// AddParsedField. Radio buttons sharing a GroupName form one choice, which OnSaveChange
        /// reduces to a single stored string.
        /// </summary>
        protected TextBox ctlToolTip;
        protected TextBox ctlTextMask;
        protected TextBox ctlValidationCondition;
        protected TextBox ctlValidationMessage;
        protected RadioButton ctlDataSourceTypeXML;
        protected RadioButton ctlDataSourceTypeSQL;
        protected TextBox ctlSQLConnectionString;
        protected TextBox ctlSQLQuery;
        protected TextBox ctlWebServiceURL;
        protected TextBox ctlAllowEdit;
        protected TextBox ctlXSLT;
        protected CheckBox ctlAutoPostBack;
        protected CheckBox ctlTypeAhead;
        protected CheckBox ctlCoverPageOnPostBack;
        protected TextBox ctlDefaultValueURL;
        protected TextBox ctlDefaultValueXSL;
        protected RadioButton ctlOverwriteNever;
        protected RadioButton ctlOverwriteWhenChanged;
        protected RadioButton ctlOverwriteWhenChangedValue;
        protected RadioButton ctlOverwriteAlways;
        protected RadioButton ctlDisplayDropDown;
        protected RadioButton ctlDisplayCheckboxes;
        protected RadioButton ctlDisplayRadioH;
        protected RadioButton ctlDisplayRadioV;
        protected RadioButton ctlDisplayTextBox;
        protected RadioButton ctlDisplayButton;
        protected RadioButton ctlDisplayRaw;
        protected RadioButton ctlDisplayDate;
        protected RadioButton ctlAllowFilterNone;
        protected RadioButton ctlAllowFilterDefault;
        protected TextBox ctlMaxHeight;
        protected TextBox ctlMaxWidth;
        protected TextBox ctlFieldIdSuffix;
        protected TextBox ctlDynamicLabel;
        protected TextBox ctlHelp;
        
        /// <summary>
        /// Adds nothing to the base load step; values are loaded by InitializeWithField instead.
        /// </summary>
        protected override void OnLoad(EventArgs e) 
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Emits the client functions that the generated markup calls. ToggleParsedField switches a
        /// text box between 20px and 200px high and swaps the link icon. ToggleSection shows or
        /// hides ID + '_Content'. GetDisplayType and GetDataSourceType read global variables
        /// holding client IDs, which later scripts in AddDisplayType and AddDataSourceType define.
        /// EnableDisableFields first shows every wrapper div, then lets the display-type and
        /// data-source rules hide divs. Hiding only accumulates, so the order of the calls does not
        /// change the result.
        /// </summary>
        protected void AddJavaScript(Panel MainPanel)
        {
            // Inside this verbatim string, doubled quotes become single double-quote characters in
            // the script. The div IDs it looks up are literal strings, not ClientIDs, so they must
            // match the ids written by AddParsedField and the other helpers character for
            // character.
            MainPanel.Controls.Add(new LiteralControl(@"
<script language='javascript' type='text/javascript'><!--
function ToggleParsedField(LinkID, ID) {
    if (document.getElementById(ID).style.height != '200px') {
        document.getElementById(ID).style.height = '200px';
        document.getElementById(ID).style.overflowX = 'scroll';
        document.getElementById(ID).style.overflowY = 'scroll';
        document.getElementById(LinkID).innerHTML = ""<img style='border-width: 0px;' src='/_layouts/images/checkin.gif' alt='Show single-line field' />"";
    } else {
        document.getElementById(ID).style.height = '20px';
        document.getElementById(ID).style.overflowX = 'hidden';
        document.getElementById(ID).style.overflowY = 'hidden';
        document.getElementById(LinkID).innerHTML = ""<img style='border-width: 0px;' src='/_layouts/images/checkout.gif' alt='Show multi-line field' />"";
    }
}
function ToggleSection(ID) {
    if (document.getElementById(ID + '_Content').style.display == 'none') {
        document.getElementById(ID + '_Content').style.display = 'block';
        document.getElementById(ID + '_CollapseImage').src = '/_layouts/images/collapseminus.gif';
    } else {
        document.getElementById(ID + '_Content').style.display = 'none';
        document.getElementById(ID + '_CollapseImage').src = '/_layouts/images/collapseplus.gif';
    }
}
function GetDisplayType() {
    if (document.getElementById(ctlDisplayDropDown).checked) return 'ctlDisplayDropDown';
    if (document.getElementById(ctlDisplayCheckboxes).checked) return 'ctlDisplayCheckboxes';
    if (document.getElementById(ctlDisplayTextBox).checked) return 'ctlDisplayTextBox';
    if (document.getElementById(ctlDisplayRadioV).checked) return 'ctlDisplayRadioV';
    if (document.getElementById(ctlDisplayRadioH).checked) return 'ctlDisplayRadioH';
    if (document.getElementById(ctlDisplayButton).checked) return 'ctlDisplayButton';
    if (document.getElementById(ctlDisplayRaw).checked) return 'ctlDisplayRaw';
    if (document.getElementById(ctlDisplayDate).checked) return 'ctlDisplayDate';
    return '';
}
function ResetFields() {
    document.getElementById('ctlWebServiceURL_Div').style.display = 'block';
    document.getElementById('ctlXSLT_Div').style.display = 'block';
    document.getElementById('ctlAllowFilter_Div').style.display = 'block';
    document.getElementById('ctlTypeAhead_Div').style.display = 'block';
    document.getElementById('ctlAllowFilter_Outer').style.display = 'block';
    document.getElementById('ctlPostBack_Outer').style.display = 'block';
    document.getElementById('ctlAllowEdit_Div').style.display = 'block';
    document.getElementById('ctlWebServiceURL_Div').style.display = 'block';
    document.getElementById('ctlSQLConnectionString_Div').style.display = 'block';
    document.getElementById('ctlSQLQuery_Div').style.display = 'block';
    document.getElementById('ctlDefaultValueXSL_Div').style.display = 'block';
    document.getElementById('ctlDefaultValueURL_Div').style.display = 'block';
    document.getElementById('ctlSQLConnectionString_Div').style.display = 'block';
    document.getElementById('ctlSQLQuery_Div').style.display = 'block';
    document.getElementById('ctlDataSourceType_Div').style.display = 'block';
    document.getElementById('ctlValidationCondition_Div').style.display = 'block';
    document.getElementById('ctlTextMask_Div').style.display = 'block';
    document.getElementById('ctlValidationMessage_Div').style.display = 'block';
}
function EnableDisableFields() {
    ResetFields();
    OnClickDisplayType();
    OnClickDataSourceType();
}
function OnClickDisplayType() {
    DisplayType = GetDisplayType();
    if(DisplayType == 'ctlDisplayDate' || DisplayType == 'ctlDisplayTextBox') {
        document.getElementById('ctlWebServiceURL_Div').style.display = 'none';
        document.getElementById('ctlXSLT_Div').style.display = 'none';
        document.getElementById('ctlSQLConnectionString_Div').style.display = 'none';
        document.getElementById('ctlSQLQuery_Div').style.display = 'none';
        document.getElementById('ctlDataSourceType_Div').style.display = 'none';
    }
    if(DisplayType == 'ctlDisplayDate' || DisplayType == 'ctlDisplayTextBox' || DisplayType == 'ctlDisplayRaw' || DisplayType == 'ctlDisplayButton') {
        document.getElementById('ctlAllowFilter_Div').style.display = 'none';
    }
    if (DisplayType != 'ctlDisplayTextBox') {
        document.getElementById('ctlTypeAhead_Div').style.display = 'none';
        document.getElementById('ctlTextMask_Div').style.display = 'none';
    }
    if (document.getElementById('ctlTypeAhead_Div').style.display == 'none' && document.getElementById('ctlAllowFilter_Div').style.display == 'none') {
        document.getElementById('ctlAllowFilter_Outer').style.display = 'none';
    }
    if (DisplayType == 'ctlDisplayDate' || DisplayType == 'ctlDisplayRaw' || DisplayType == 'ctlDisplayTextBox' || DisplayType == 'ctlDisplayButton') {
        document.getElementById('ctlPostBack_Outer').style.display = 'none';
    }
    if (DisplayType == 'ctlDisplayRaw') {
        document.getElementById('ctlAllowEdit_Div').style.display = 'none';
        document.getElementById('ctlDefaultValueXSL_Div').style.display = 'none';
        document.getElementById('ctlDefaultValueURL_Div').style.display = 'none';
        document.getElementById('ctlValidationCondition_Div').style.display = 'none';
        document.getElementById('ctlValidationMessage_Div').style.display = 'none';
    }
}
function GetDataSourceType() {
    if (document.getElementById(ctlDataSourceTypeXML).checked) return 'ctlDataSourceTypeXML';
    if (document.getElementById(ctlDataSourceTypeSQL).checked) return 'ctlDataSourceTypeSQL';
    return '';
}
function OnClickDataSourceType() {
    DataSourceType = GetDataSourceType();
    if (DataSourceType == 'ctlDataSourceTypeXML') {
        document.getElementById('ctlSQLConnectionString_Div').style.display = 'none';
        document.getElementById('ctlSQLQuery_Div').style.display = 'none';
    } else {
        document.getElementById('ctlWebServiceURL_Div').style.display = 'none';
    }
}
--></script>
            "));
        }

        /// <summary>
        /// Builds the whole panel in document order. The script functions come first, then four
        /// sections, and each AddSectionTitle must be paired with an AddSectionBottom because the
        /// title leaves a table row and cell open. The closing script comes last, so that by the
        /// time it runs every wrapper div and client ID variable it reads already exists.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The functions must be present before any onclick handler or the closing
            // EnableDisableFields call refers to them.
            AddJavaScript(MainPanel);

            // The section ID becomes the prefix of its client elements, e.g.
            // secDisplayType_Content is the cell that ToggleSection hides.
            AddSectionTitle(MainPanel, "secDisplayType", "Basic Display Options");
            AddDisplayType(MainPanel);
            AddSectionBottom(MainPanel);
            
            AddSectionTitle(MainPanel, "secDataSource", "Data Source");
            // The radio group is added ahead of the parsed fields so its client ID variables are
            // defined before the closing script calls GetDataSourceType.
            AddDataSourceType(MainPanel);
            // AddParsedField returns the text box it created, and the result must be stored in the
            // field, because InitializeWithField, OnSaveChange and btnFormat_Click all read these
            // fields.
            ctlSQLConnectionString = AddParsedField(MainPanel, "ctlSQLConnectionString", "Connection String", new EventHandler(ConnectionString_Default_Click));
            ctlSQLQuery = AddParsedField(MainPanel, "ctlSQLQuery", "SQL Query", new EventHandler(SQLQuery_Default_Click));
            ctlWebServiceURL = AddParsedField(MainPanel, "ctlWebServiceURL", "Source URL", new EventHandler(WebServiceURL_Default_Click));
            ctlXSLT = AddParsedField(MainPanel, "ctlXSLT", "Transformation", new EventHandler(XSLT_Default_Click));
            ctlDefaultValueURL = AddParsedField(MainPanel, "ctlDefaultValueURL", "Default Value: Source URL", new EventHandler(DefaultValueURL_Default_Click));
            ctlDefaultValueXSL = AddParsedField(MainPanel, "ctlDefaultValueXSL", "Default Value: Transformation", new EventHandler(DefaultValueXSL_Default_Click));
            AddSectionBottom(MainPanel);

            AddSectionTitle(MainPanel, "secUIExt", "UI (User Interface)");
            // The label's example is the same string that TextMask_Default_Click inserts.
            ctlTextMask = AddParsedField(MainPanel, "ctlTextMask", "Text Mask, e.g. (999) 999-9999", new EventHandler(TextMask_Default_Click));
            ctlValidationCondition = AddParsedField(MainPanel, "ctlValidationCondition", "Validation Condition (XSL or RegEx)", new EventHandler(ValidationCondition_Default_Click));
            ctlToolTip = AddParsedField(MainPanel, "ctlToolTip", "Tool Tip (hover hint)", new EventHandler(ToolTip_Default_Click));
            // Validation message, dimensions and filters use their own helpers because they are
            // not multi-line parsed fields and have different layouts.
            AddValidationMessage(MainPanel);
            AddDimensions(MainPanel);
            AddFilters(MainPanel);
            AddSectionBottom(MainPanel);

            AddSectionTitle(MainPanel, "secAdvancedBehavior", "Advanced Behavior");
            // Overwrite policy and suffix have no wrapper div, so the client rules never hide
            // them.
            AddOverwritePolicy(MainPanel);
            AddPostBackOptions(MainPanel);
            AddSuffix(MainPanel);
            // Edit options, substitute label and help are parsed fields, so they also get the
            // Default Template and Format links.
            ctlAllowEdit = AddParsedField(MainPanel, "ctlAllowEdit", "Edit Options", new EventHandler(AllowEdit_Default_Click));
            ctlDynamicLabel = AddParsedField(MainPanel, "ctlDynamicLabel", "Substitute Label", new EventHandler(DynamicLabel_Default_Click));
            ctlHelp = AddParsedField(MainPanel, "ctlHelp", "Help Message", new EventHandler(Help_Default_Click));
            AddSectionBottom(MainPanel);

            // Runs once as the page is parsed, after all generated elements exist, so the initial
            // visibility matches whichever radios InitializeWithField checked.
            MainPanel.Controls.Add(new LiteralControl(@"
            <script language='javscript' type='text/javascript'><!--
            EnableDisableFields();
            --></script>
            "));
        }

        /// <summary>
        /// Opens a full-width table whose header link calls ToggleSection(ID) and whose second row
        /// holds the content cell. For ID "secDataSource" it creates secDataSource_Outer,
        /// secDataSource_CollapseImage and secDataSource_Content. The table, row and cell are left
        /// open for AddSectionBottom to close, and Title is inserted as raw markup.
        /// </summary>
        protected void AddSectionTitle(Panel MainPanel, string ID, string Title)
        {
            MainPanel.Controls.Add(new LiteralControl(@"
            <table id='" + ID + @"_Outer' border='0' cellspacing='0' cellpadding='0' width='100%' style='margin-bottom: 20px;'>
                <tr>
                    <td class='ms-authoringcontrols'><a href='javascript:ToggleSection(""" + ID + @""")' style='text-decoration: none;'><img id='" + ID + @"_CollapseImage' src='/_layouts/images/collapseminus.gif' alt='Collapse / Expand Section: ' style='border-width: 0px; vertical-align: middle;' /><strong>" + Title + @"</strong></a></td>
                </tr>
                <tr>
                    <td id='" + ID + @"_Content' class='ms-authoringcontrols' style='border: solid 1px #666666; padding: 10px; padding-bottom: 0px;'>
            "));
        }

        /// <summary>
        /// Closes the cell, row and table opened by the matching AddSectionTitle.
        /// </summary>
        protected void AddSectionBottom(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"
                    </td>
                </tr>
            </table>"));
        }

        /// <summary>
        /// Creates the eight display-type radios in one group, laid out in rows of three, three and
        /// two. Drop-Down List starts checked, but InitializeWithField overwrites every button's
        /// Checked value on the first request.
        /// </summary>
        protected void AddDisplayType(Panel MainPanel)
        {
            ctlDisplayDropDown = new RadioButton() { ID = "ctlDisplayDropDown", Text = "Drop-Down List", GroupName = "ctlDisplayType", Checked = true };
            ctlDisplayCheckboxes = new RadioButton() { ID = "ctlDisplayCheckboxes", Text = "Checkboxes", GroupName = "ctlDisplayType" };
            ctlDisplayTextBox = new RadioButton() { ID = "ctlDisplayTextBox", Text = "Text Box", GroupName = "ctlDisplayType" };
            ctlDisplayRadioV = new RadioButton() { ID = "ctlDisplayRadioV", Text = "Vertical Radios", GroupName = "ctlDisplayType" };
            ctlDisplayRadioH = new RadioButton() { ID = "ctlDisplayRadioH", Text = "Horizontal Radios", GroupName = "ctlDisplayType" };
            ctlDisplayButton = new RadioButton() { ID = "ctlDisplayButton", Text = "Button", GroupName = "ctlDisplayType" };
            ctlDisplayRaw = new RadioButton() { ID = "ctlDisplayRaw", Text = "Raw", GroupName = "ctlDisplayType" };
            ctlDisplayDate = new RadioButton() { ID = "ctlDisplayDate", Text = "Date", GroupName = "ctlDisplayType" };
            // Each click re-runs the full client visibility pass, so fields hidden for the
            // previous type reappear when they apply again.
            ctlDisplayDropDown.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayCheckboxes.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayTextBox.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayRadioV.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayRadioH.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayButton.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayRaw.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDisplayDate.Attributes.Add("onclick", "EnableDisableFields()");

            MainPanel.Controls.Add(new LiteralControl(@"
            <table border='0' cellspacing='0' cellpadding='0' width='100%'>
                <tr>
                    <td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayDropDown);
            MainPanel.Controls.Add(new LiteralControl(@"</td><td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayCheckboxes);
            MainPanel.Controls.Add(new LiteralControl(@"</td><td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayTextBox);
            MainPanel.Controls.Add(new LiteralControl(@"
                    </td>
                </tr>
                <tr>
                    <td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayRadioV);
            MainPanel.Controls.Add(new LiteralControl(@"</td><td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayRadioH);
            MainPanel.Controls.Add(new LiteralControl(@"</td><td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayButton);
            MainPanel.Controls.Add(new LiteralControl(@"
                    </td>
                </tr>
                <tr>
                    <td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayRaw);
            MainPanel.Controls.Add(new LiteralControl(@"</td><td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(ctlDisplayDate);
            // Leaves an empty third cell in the last row so it has as many cells as the two rows
            // above it.
            MainPanel.Controls.Add(new LiteralControl(@"</td><td class='ms-authoringcontrols'>"));
            MainPanel.Controls.Add(new LiteralControl(@"
                    </td>
                </tr>
            </table><br />"));

            // Publishes each button's ClientID under a global whose name matches the server ID,
            // which is what GetDisplayType reads. The buttons are added to MainPanel before
            // ClientID is read, so any naming-container prefix is included.
            MainPanel.Controls.Add(new LiteralControl(@"
            <script language='javascript' type='text/javascript'><!--
            var ctlDisplayDropDown = '" + ctlDisplayDropDown.ClientID + @"';
            var ctlDisplayCheckboxes = '" + ctlDisplayCheckboxes.ClientID + @"';
            var ctlDisplayTextBox = '" + ctlDisplayTextBox.ClientID + @"';
            var ctlDisplayRadioV = '" + ctlDisplayRadioV.ClientID + @"';
            var ctlDisplayRadioH = '" + ctlDisplayRadioH.ClientID + @"';
            var ctlDisplayButton = '" + ctlDisplayButton.ClientID + @"';
            var ctlDisplayRaw = '" + ctlDisplayRaw.ClientID + @"';
            var ctlDisplayDate = '" + ctlDisplayDate.ClientID + @"';
            --></script>
            "));
        }

        /// <summary>
        /// Four radios in one group. OnSaveChange stores them as Always, WhenChanged,
        /// WhenChangedValue or Never, and uses Never when none is checked.
        /// </summary>
        protected void AddOverwritePolicy(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"Overwrite Policy:"));
            ctlOverwriteNever = new RadioButton() { ID = "ctlOverwriteNever", Text = "Never", GroupName = "ctlOverwritePolicy", Checked = true };
            ctlOverwriteWhenChanged = new RadioButton() { ID = "ctlOverwriteWhenChanged", Text = "When URL value changes", GroupName = "ctlOverwritePolicy" };
            ctlOverwriteWhenChangedValue = new RadioButton() { ID = "ctlOverwriteWhenChangedValue", Text = "When default value changes", GroupName = "ctlOverwritePolicy" };
            ctlOverwriteAlways = new RadioButton() { ID = "ctlOverwriteAlways", Text = "Always", GroupName = "ctlOverwritePolicy" };

            MainPanel.Controls.Add(ctlOverwriteNever);
            MainPanel.Controls.Add(ctlOverwriteWhenChanged);
            MainPanel.Controls.Add(ctlOverwriteWhenChangedValue);
            MainPanel.Controls.Add(ctlOverwriteAlways);
            MainPanel.Controls.Add(new LiteralControl(@"<br /><br />"));
        }

        /// <summary>
        /// Wraps the filter radios and the Type Ahead box in the divs the client script hides.
        /// ctlAllowFilter_Outer is hidden only when both ctlAllowFilter_Div and ctlTypeAhead_Div
        /// are hidden, e.g. for the Date type.
        /// </summary>
        protected void AddFilters(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"
                <div id='ctlAllowFilter_Outer'>
                    <table border='0' cellpadding='0' cellspacing='0' width='100%'>
                        <tr>
                            <td class='ms-authoringcontrols'><div id='ctlAllowFilter_Div'>"));
            MainPanel.Controls.Add(new LiteralControl(@"Filtering Options:"));
            // Neither filter radio starts checked; OnSaveChange stores "none" unless Default is
            // checked.
            ctlAllowFilterNone = new RadioButton() { ID = "ctlAllowFilterNone", Text = "None", GroupName = "ctlAllowFilter" };
            ctlAllowFilterDefault = new RadioButton() { ID = "ctlAllowFilterDefault", Text = "Default", GroupName = "ctlAllowFilter" };
            MainPanel.Controls.Add(ctlAllowFilterNone);
            MainPanel.Controls.Add(ctlAllowFilterDefault);
            MainPanel.Controls.Add(new LiteralControl(@"
                            </div></td><td class='ms-authoringcontrols'><div id='ctlTypeAhead_Div'>"));
            // Type Ahead is shown only for the Text Box display type.
            ctlTypeAhead = new CheckBox() { ID = "ctlTypeAhead", Text = "Type Ahead" };
            MainPanel.Controls.Add(ctlTypeAhead);
            MainPanel.Controls.Add(new LiteralControl(@"
                            </div></td>
                        </tr>
                    </table>
                    <br />
                </div>
            "));
        }

        /// <summary>
        /// Creates the XML/SQL choice inside ctlDataSourceType_Div, which is hidden for the Date
        /// and Text Box types. When XML is chosen the SQL rows are hidden; otherwise the Source URL
        /// row is hidden.
        /// </summary>
        protected void AddDataSourceType(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"<div id='ctlDataSourceType_Div'>"));
            MainPanel.Controls.Add(new LiteralControl(@"Data Source Type:"));
            ctlDataSourceTypeXML = new RadioButton() { ID = "ctlDataSourceTypeXML", Text = "XML", GroupName = "ctlDataSourceType", Checked = true };
            // Switching the source re-runs the visibility pass so the matching rows appear.
            ctlDataSourceTypeXML.Attributes.Add("onclick", "EnableDisableFields()");
            ctlDataSourceTypeSQL = new RadioButton() { ID = "ctlDataSourceTypeSQL", Text = "SQL", GroupName = "ctlDataSourceType" };
            ctlDataSourceTypeSQL.Attributes.Add("onclick", "EnableDisableFields()");

            MainPanel.Controls.Add(ctlDataSourceTypeXML);
            MainPanel.Controls.Add(ctlDataSourceTypeSQL);
            MainPanel.Controls.Add(new LiteralControl(@"<br /><br /></div>"));

            // Defines the globals that GetDataSourceType reads, using client IDs taken after the
            // radios were added.
            MainPanel.Controls.Add(new LiteralControl(@"
            <script language='javascript' type='text/javascript'><!--
            var ctlDataSourceTypeXML = '" + ctlDataSourceTypeXML.ClientID + @"';
            var ctlDataSourceTypeSQL = '" + ctlDataSourceTypeSQL.ClientID + @"';
            --></script>
            "));
        }

        /// <summary>
        /// Both checkboxes sit in ctlPostBack_Outer, which is hidden for the Date, Raw, Text Box
        /// and Button types.
        /// </summary>
        protected void AddPostBackOptions(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"
                <div id='ctlPostBack_Outer'>
                <table border='0' cellpadding='0' cellspacing='0' width='100%'>
                    <tr>
                        <td class='ms-authoringcontrols'>"));
            ctlAutoPostBack = new CheckBox() { ID = "ctlAutoPostBack", Text = "Automatic Post Back" };
            MainPanel.Controls.Add(ctlAutoPostBack);

            MainPanel.Controls.Add(new LiteralControl(@"
                        </td><td class='ms-authoringcontrols'>"));
            ctlCoverPageOnPostBack = new CheckBox() { ID = "ctlCoverPageOnPostBack", Text = "Cover Page On Post Back" };
            MainPanel.Controls.Add(ctlCoverPageOnPostBack);

            MainPanel.Controls.Add(new LiteralControl(@"
                        </td>
                    </tr>
                </table>
                <br />
                </div>
            "));
        }

        /// <summary>
        /// The suffix box has no wrapper div, so it stays visible for every display type.
        /// </summary>
        protected void AddSuffix(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"Suffix: "));
            ctlFieldIdSuffix = new TextBox() { ID = "ctlFieldIdSuffix", Width = Unit.Pixel(200) };
            MainPanel.Controls.Add(ctlFieldIdSuffix);
            MainPanel.Controls.Add(new LiteralControl(@"<br /><br />"));
        }

        /// <summary>
        /// Wrapped in ctlValidationMessage_Div so the client script can hide it for the Raw type.
        /// </summary>
        protected void AddValidationMessage(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"<div id='ctlValidationMessage_Div'>"));
            MainPanel.Controls.Add(new LiteralControl(@"Validation Message: "));
            ctlValidationMessage = new TextBox() { ID = "ctlValidationMessage", Width = Unit.Pixel(200) };
            MainPanel.Controls.Add(ctlValidationMessage);
            MainPanel.Controls.Add(new LiteralControl(@"<br /><br />"));
            MainPanel.Controls.Add(new LiteralControl(@"</div>"));
        }

        /// <summary>
        /// Width and height are free text, stored exactly as typed; the labels suggest CSS lengths
        /// such as 200px.
        /// </summary>
        protected void AddDimensions(Panel MainPanel)
        {
            MainPanel.Controls.Add(new LiteralControl(@"
                <table border='0' cellpadding='0' cellspacing='0' width='100%'>
                    <tr>
                        <td class='ms-authoringcontrols'>Width, e.g. 200px: "));
            ctlMaxWidth = new TextBox() { ID = "ctlMaxWidth", Width = Unit.Pixel(75) };
            MainPanel.Controls.Add(ctlMaxWidth);
            MainPanel.Controls.Add(new LiteralControl(@"
                        </td>
                        <td class='ms-authoringcontrols'>Height, e.g. 200px: "));
            ctlMaxHeight = new TextBox() { ID = "ctlMaxHeight", Width = Unit.Pixel(75) };
            MainPanel.Controls.Add(ctlMaxHeight);
            // Closes the row with a second opening row tag before the table ends.
            MainPanel.Controls.Add(new LiteralControl(@"
                        </td>
                    <tr>
                </table><br />"));
        }

        /// <summary>
        /// Builds one labelled, collapsible text field and returns its text box. The multi-line box
        /// starts 20px high with no wrapping and hidden scrollbars, so it looks like a single line
        /// until the toggle link enlarges it. Everything is wrapped in ID + "_Div" for the client
        /// rules. The link buttons get IDs ID + "_Default" and ID + "_Format", a naming scheme that
        /// btnFormat_Click depends on.
        /// </summary>
        protected TextBox AddParsedField(Panel MainPanel, string ID, string Title, EventHandler DefaultTemplate)
        {
            TextBox ctlParsedField = new TextBox() { TextMode = TextBoxMode.MultiLine, Width = Unit.Pixel(400), Height = Unit.Pixel(20), Wrap = false };
            ctlParsedField.ID = ID;
            ctlParsedField.Style["display"] = "inline-block";
            ctlParsedField.Style["overflow-y"] = "hidden";
            ctlParsedField.Style["overflow-x"] = "hidden";

            MainPanel.Controls.Add(new LiteralControl("<div id='" + ID + "_Div'>"));
            MainPanel.Controls.Add(new LiteralControl(@"
                <table width='100%' cellspacing='0' cellpadding='0' border='0'><tr>
                    <td class='ms-authoringcontrols'>" + Title + @":</td>
                    <td class='ms-authoringcontrols' style='text-align: right; vertical-align: top; padding-right: 18px;'>"));
            // A postback link that runs the caller's handler, which replaces the box's text with a
            // starter template.
            LinkButton btnDefaultTemplate = new LinkButton() { Text = "Default Template" };
            btnDefaultTemplate.ID = ID + @"_Default";
            btnDefaultTemplate.Click += DefaultTemplate;
            MainPanel.Controls.Add(btnDefaultTemplate);

            MainPanel.Controls.Add(new LiteralControl(" | "));
            // Every parsed field shares one Format handler, which works out the field from this
            // button's ID.
            LinkButton btnFormat = new LinkButton() { Text = "Format" };
            btnFormat.ID = ID + @"_Format";
            btnFormat.Click += new EventHandler(btnFormat_Click);
            MainPanel.Controls.Add(btnFormat);

            MainPanel.Controls.Add(new LiteralControl(@"
                    </td>
                </tr></table>
            "));

            MainPanel.Controls.Add(new LiteralControl(@"
                <table border='0' cellspacing='0' cellpadding='0'><tr><td style='vertical-align: top;'>
            "));
            // Added before the toggle markup is built, so the ClientID read below carries the
            // naming-container prefix.
            MainPanel.Controls.Add(ctlParsedField);

            // The toggle passes the text box's ClientID, not its plain ID, because getElementById
            // needs the rendered id.
            MainPanel.Controls.Add(new LiteralControl(@"
                </td><td style='vertical-align: top;'>
                    <a style='vertical-align: middle; display: inline-block;' id='" + ID + @"_Toggle' href='javascript:ToggleParsedField(""" + ID + @"_Toggle"", """ + ctlParsedField.ClientID + @""")'><img style='border-width: 0px;' src='/_layouts/images/checkout.gif' alt='Show multi-line field' /></a>
                </td></tr></table>
            "));

            MainPanel.Controls.Add(new LiteralControl(@"<br /></div>"));

            return ctlParsedField;
        }

		/// <summary>
		/// Returning true asks SharePoint to render this editor as its own section of the column
		/// settings page.
		/// </summary>
		public bool DisplayAsNewSection 
		{
			get { return true; }
		}

		/// <summary>
		/// Does nothing for fields that are not ActiveField. EnsureChildControls guarantees the
		/// control fields exist before they are assigned.
		/// </summary>
		public void InitializeWithField(SPField field)
		{
			ActiveField ctlField = field as ActiveField;
			if (ctlField == null)
				return;

			EnsureChildControls();
			// Loads stored values only on the first request. On a postback, such as a Default
			// Template or Format click, the posted and handler-set text would otherwise be
			// replaced by the saved values.
			if (!Page.IsPostBack) 
			{
				ctlToolTip.Text = ctlField.ToolTip;
				ctlTextMask.Text = ctlField.TextMask;
				ctlValidationCondition.Text = ctlField.ValidationCondition;
				ctlValidationMessage.Text = ctlField.ValidationMessage;
				// Each radio is set from an exact, case-sensitive comparison, which also clears
				// the checked default set at creation. If the stored value matches no option, e.g.
				// an empty DataSourceType, the whole group ends up unchecked: the client script
				// then treats the source as not XML, and OnSaveChange saves "xml".
				ctlDataSourceTypeSQL.Checked = ctlField.DataSourceType == "sql";
				ctlDataSourceTypeXML.Checked = ctlField.DataSourceType == "xml";
				ctlSQLConnectionString.Text = ctlField.SQLConnectionString;
				ctlSQLQuery.Text = ctlField.SQLQuery;
				ctlWebServiceURL.Text = ctlField.WebServiceURL;
				ctlAllowEdit.Text = ctlField.AllowEdit;
				ctlXSLT.Text = ctlField.XSLT;
				// Checkbox states are stored as the strings "True" or "False", which OnSaveChange
				// writes.
				ctlAutoPostBack.Checked = ctlField.AutoPostBack == "True";
				ctlTypeAhead.Checked = ctlField.TypeAhead == "True";
				ctlCoverPageOnPostBack.Checked = ctlField.CoverPageOnPostBack == "True";
				ctlDefaultValueURL.Text = ctlField.DefaultValueURL;
				ctlDefaultValueXSL.Text = ctlField.DefaultValueXSL;
				ctlOverwriteNever.Checked = ctlField.OverwritePolicy == "Never";
				ctlOverwriteWhenChanged.Checked = ctlField.OverwritePolicy == "WhenChanged";
				ctlOverwriteWhenChangedValue.Checked = ctlField.OverwritePolicy == "WhenChangedValue";
				ctlOverwriteAlways.Checked = ctlField.OverwritePolicy == "Always";
				// An unmatched DisplayType leaves all eight unchecked. GetDisplayType then returns
				// an empty string, and a save without a new choice stores "TextBox".
				ctlDisplayCheckboxes.Checked = ctlField.DisplayType == "Checkboxes";
				ctlDisplayDropDown.Checked = ctlField.DisplayType == "DropDown";
				ctlDisplayRadioV.Checked = ctlField.DisplayType == "RadioV";
				ctlDisplayRadioH.Checked = ctlField.DisplayType == "RadioH";
				ctlDisplayTextBox.Checked = ctlField.DisplayType == "TextBox";
				ctlDisplayButton.Checked = ctlField.DisplayType == "Button";
				ctlDisplayRaw.Checked = ctlField.DisplayType == "Raw";
				ctlDisplayDate.Checked = ctlField.DisplayType == "Date";
				ctlAllowFilterNone.Checked = ctlField.AllowFilter == "none";
				ctlAllowFilterDefault.Checked = ctlField.AllowFilter == "default";
				ctlMaxHeight.Text = ctlField.MaxHeight;
				ctlMaxWidth.Text = ctlField.MaxWidth;
				ctlFieldIdSuffix.Text = ctlField.FieldIdSuffix;
				ctlDynamicLabel.Text = ctlField.DynamicLabel;
				ctlHelp.Text = ctlField.Help;
			}
		}

		/// <summary>
		/// Copies every control back into the field's string properties and ignores fields that are
		/// not ActiveField. Each radio group becomes a single string via a chain of conditionals
		/// that ends in a fallback.
		/// </summary>
		public void OnSaveChange(SPField field, bool isNewField)
		{
			ActiveField ctlField = field as ActiveField;
			if (ctlField == null)
				return;

			ctlField.ValidationCondition = ctlValidationCondition.Text;
			ctlField.ToolTip = ctlToolTip.Text;
			ctlField.TextMask = ctlTextMask.Text;
			ctlField.ValidationMessage = ctlValidationMessage.Text;
			// Anything other than an explicit SQL choice is stored as "xml".
			ctlField.DataSourceType = ctlDataSourceTypeSQL.Checked ? "sql" : "xml";
			ctlField.SQLConnectionString = ctlSQLConnectionString.Text;
			ctlField.SQLQuery = ctlSQLQuery.Text;
			ctlField.WebServiceURL = ctlWebServiceURL.Text;
			ctlField.AllowEdit = ctlAllowEdit.Text;
			ctlField.XSLT = ctlXSLT.Text;
			ctlField.AutoPostBack = ctlAutoPostBack.Checked ? "True" : "False";
			ctlField.TypeAhead = ctlTypeAhead.Checked ? "True" : "False";
			ctlField.CoverPageOnPostBack = ctlCoverPageOnPostBack.Checked ? "True" : "False";
			ctlField.DefaultValueURL = ctlDefaultValueURL.Text;
			ctlField.DefaultValueXSL = ctlDefaultValueXSL.Text;
			// Checks Always first, then the two change policies; when nothing is checked it stores
			// "Never".
			ctlField.OverwritePolicy = ctlOverwriteAlways.Checked ? "Always" : ctlOverwriteWhenChanged.Checked ? "WhenChanged" : ctlOverwriteWhenChangedValue.Checked ? "WhenChangedValue" : "Never";
			// Checked in a fixed order with "TextBox" as the fallback. Only one button in the
			// group can be checked, so the order matters only when none is.
			ctlField.DisplayType = ctlDisplayDropDown.Checked ? "DropDown" : ctlDisplayCheckboxes.Checked ? "Checkboxes" : ctlDisplayRadioH.Checked ? "RadioH" : ctlDisplayRadioV.Checked ? "RadioV" : ctlDisplayButton.Checked ? "Button" : ctlDisplayRaw.Checked ? "Raw" : ctlDisplayDate.Checked ? "Date" : "TextBox";
			// Saves "default" only when that radio is checked, so an unchecked group becomes
			// "none".
			ctlField.AllowFilter = ctlAllowFilterDefault.Checked ? "default" : "none";
			ctlField.MaxHeight = ctlMaxHeight.Text;
			ctlField.MaxWidth = ctlMaxWidth.Text;
			ctlField.FieldIdSuffix = ctlFieldIdSuffix.Text;
			ctlField.DynamicLabel = ctlDynamicLabel.Text;
			ctlField.Help = ctlHelp.Text;
		}

        /// <summary>
        /// Runs on the postback from the field's Default Template link. It sets the Source URL box
        /// to a minimal XSLT skeleton, which survives because InitializeWithField skips postbacks.
        /// </summary>
        public void WebServiceURL_Default_Click(object sender, EventArgs e)
        {
            ctlWebServiceURL.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0""
    xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        /// <summary>
        /// Starter stylesheet that declares the Atom and data-services namespace prefixes, so
        /// templates can match feed elements without adding declarations by hand.
        /// </summary>
        public void XSLT_Default_Click(object sender, EventArgs e)
        {
            ctlXSLT.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0""
    xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
    xmlns:def=""http://www.w3.org/2005/Atom""
    xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata""
    xmlns:d=""http://schemas.microsoft.com/ado/2007/08/dataservices"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        /// <summary>
        /// Minimal stylesheet with the XML declaration omitted from its output.
        /// </summary>
        public void DefaultValueURL_Default_Click(object sender, EventArgs e)
        {
            ctlDefaultValueURL.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        /// <summary>
        /// Uses the same namespace-declaring skeleton as the Transformation field.
        /// </summary>
        public void DefaultValueXSL_Default_Click(object sender, EventArgs e)
        {
            ctlDefaultValueXSL.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0""
    xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
    xmlns:def=""http://www.w3.org/2005/Atom""
    xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata""
    xmlns:d=""http://schemas.microsoft.com/ado/2007/08/dataservices"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        /// <summary>
        /// Gives the XSL form of a validation condition; the label says a regular expression is
        /// also accepted.
        /// </summary>
        public void ValidationCondition_Default_Click(object sender, EventArgs e)
        {
            ctlValidationCondition.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0""
    xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
    xmlns:def=""http://www.w3.org/2005/Atom""
    xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata""
    xmlns:d=""http://schemas.microsoft.com/ado/2007/08/dataservices"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        public void TextMask_Default_Click(object sender, EventArgs e)
        {
            // Plain text, not XML, so Format on this field fails and shows the alert.
            ctlTextMask.Text = @"(999) 999-9999";
        }

        public void ToolTip_Default_Click(object sender, EventArgs e)
        {
            // Plain text, so Format on this field also shows the alert.
            ctlToolTip.Text = @"Enter value in the field provided...";
        }

        public void AllowEdit_Default_Click(object sender, EventArgs e)
        {
            // Minimal stylesheet skeleton for the edit options.
            ctlAllowEdit.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        public void SQLQuery_Default_Click(object sender, EventArgs e)
        {
            // Example query on SQL Server's sysobjects table; xtype 'U' restricts it to user
            // tables.
            ctlSQLQuery.Text = @"select id, name from sysobjects where xtype = 'U'";
        }

        public void ConnectionString_Default_Click(object sender, EventArgs e)
        {
            // An ODBC-style starter string with empty user and password values left to be filled
            // in.
            ctlSQLConnectionString.Text = @"Driver={SQL Server};Server=localhost;Database=master;Uid=;Pwd=;";
        }

        public void DynamicLabel_Default_Click(object sender, EventArgs e)
        {
            // Minimal stylesheet skeleton for the substitute label.
            ctlDynamicLabel.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        public void Help_Default_Click(object sender, EventArgs e)
        {
            // Minimal stylesheet skeleton for the help message.
            ctlHelp.Text = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
<xsl:output method=""xml"" omit-xml-declaration=""yes"" />
<xsl:template match=""/"">
    <!-- Add Text Here -->
</xsl:template>
</xsl:stylesheet>";
        }

        /// <summary>
        /// Re-indents one parsed field's XML in place. It gets the field name by removing
        /// everything from the last underscore of the sender's ID, e.g. "ctlSQLQuery_Format" gives
        /// "ctlSQLQuery", then maps that name to its text box. An unknown name, text that is not
        /// well-formed XML, or any other exception falls into the catch, leaving the text
        /// unchanged.
        /// </summary>
        public void btnFormat_Click(object sender, EventArgs e)
        {
            try {
                string ID = ((LinkButton)sender).ID;
                // LastIndexOf is used so that only the "_Format" suffix is removed.
                ID = ID.Substring(0, ID.LastIndexOf("_"));

                TextBox control;
                
                switch (ID) {
                    case "ctlWebServiceURL":
                        control = ctlWebServiceURL;
                        break;
                    case "ctlXSLT":
                        control = ctlXSLT;
                        break;
                    case "ctlDefaultValueURL":
                        control = ctlDefaultValueURL;
                        break;
                    case "ctlDefaultValueXSL":
                        control = ctlDefaultValueXSL;
                        break;
                    case "ctlAllowEdit":
                        control = ctlAllowEdit;
                        break;
                    case "ctlHelp":
                        control = ctlHelp;
                        break;
                    case "ctlDynamicLabel":
                        control = ctlDynamicLabel;
                        break;
                    case "ctlSQLConnectionString":
                        control = ctlSQLConnectionString;
                        break;
                    case "ctlSQLQuery":
                        control = ctlSQLQuery;
                        break;
                    case "ctlTextMask":
                        control = ctlTextMask;
                        break;
                    case "ctlValidationCondition":
                        control = ctlValidationCondition;
                        break;
                    case "ctlToolTip":
                        control = ctlToolTip;
                        break;
                    default:
                        // Thrown only to reach the shared catch, where it produces the same alert
                        // as a parse error.
                        throw new Exception("Unable to find control");
                }

                XmlDocument xdoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // text.
                xdoc.XmlResolver = null;
                // Fails for non-XML fields such as the SQL query, connection string, text mask or
                // tool tip, and for an empty box.
                xdoc.LoadXml(control.Text);

                StringWriter sw = new StringWriter();
                XmlTextWriter xtw = new XmlTextWriter(sw);
                // Indented output places each element on its own line with nested indentation,
                // replacing the original layout.
                xtw.Formatting = Formatting.Indented;
                xdoc.WriteTo(xtw);
                control.Text = sw.ToString();
            } catch {
                // Adds an alert script to this control's own Controls, so the message shows when
                // the page is rendered after the postback.
                Controls.Add(new LiteralControl(@"<script language='javascript'>alert('Unable to format XML. Check the syntax and try again.');</script>"));
            }
        }
    }
}
