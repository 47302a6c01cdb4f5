using System;
using System.Linq;
using Xunit;
using static ControlTests;

/// <summary>
/// Validation, default values, edit options, presentation and the button, on the behind-the-licence item form
/// </summary>
public class OptionsTests
{
	[Fact]
	public void RequiredFieldLeftEmptyIsRefused() {
		string list;
		// Every display type must refuse an empty required value and save no item.
		foreach (string type in new[] { "ctlDisplayDropDown", "ctlDisplayCheckboxes", "ctlDisplayRadioV", "ctlDisplayTextBox", "ctlDisplayDate" }) {
			Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", type, "Required", "on").Click("Save");
			Assert.Contains("<span class='ms-formvalidation'>You must specify a value for this required field.</span>", form.Html);
			Assert.DoesNotContain("<td class=\"value\">", form.Open("Default.aspx?List=" + list).Html);
		}
		// The button display always holds a choice, Red first, so required passes without input.
		Browser button = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", "ctlDisplayButton", "Required", "on");
		Assert.Equal("Red", Listed(button.Click("Save")));
	}

	[Fact]
	public void ValidationConditionAsRegularExpressionOrXsl() {
		string list;
		Browser form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlValidationCondition", "^[0-9]+$");
		Assert.Contains("<span class='ms-formvalidation'>Not a valid value</span>", form.Set("c", "12a").Click("Save").Html);
		Assert.Equal("123", Listed(form.Set("c", "123").Click("Save")));

		// The XSL condition reads the posted choice as /value/select/option/@value and passes when
		// it writes "true".
		string condition = Text("<xsl:if test=\"/value/select/option/@value = 'green'\">true</xsl:if>");
		form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlValidationCondition", condition, "ctlValidationMessage", "Only green");
		Assert.Contains("<span class='ms-formvalidation'>Only green</span>", form.Set("c", "red").Click("Save").Html);
		Assert.Equal("Green", Listed(form.Set("c", "green").Click("Save")));
	}

	[Fact]
	public void DefaultValuesFillANewItem() {
		string list;
		Assert.Equal("hello", NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlDefaultValueXSL", Text("hello")).Value("c"));
		Assert.Equal("blue", NewForm(out list, "ctlWebServiceURL", Feed, "ctlDefaultValueXSL", Text("blue")).Value("c"));
		// The XSL runs over the fetched URL, whose second option is green.
		Assert.Equal("green", NewForm(out list, "ctlWebServiceURL", Feed, "ctlDefaultValueURL", Feed, "ctlDefaultValueXSL", Text("<xsl:value-of select='select/option[2]/@value'/>")).Value("c"));
		// A URL without XSL gives the whole document as the default.
		Assert.Contains("<option value=\"navy\">Navy</option>", NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlDefaultValueURL", Browser.Site + "shades.xml").Value("c"));
		// A default not among the choices is reported with its text HTML-encoded.
		Assert.Contains("Cannot find new default value &#39;&lt;i&gt;pink&lt;/i&gt;&#39; in field &#39;Colour&#39;", NewForm(out list, "ctlWebServiceURL", Feed, "ctlDefaultValueXSL", Text("<i>pink</i>")).Html);
	}

	[Fact]
	public void OverwritePolicyDecidesLaterLoads() {
		string[] policies = { "ctlOverwriteNever", "ctlOverwriteAlways", "ctlOverwriteWhenChanged", "ctlOverwriteWhenChangedValue" };
		// First value on opening the saved "mine", then after typing "typed" and posting back.
		// Never keeps both, Always forces the default both times, and the two WhenChanged policies
		// give the default on opening only.
		string[] expected = { "mine typed", "default default", "default typed", "default typed" };
		for (int i = 0; i < policies.Length; i++) {
			string list;
			Browser form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlOverwritePolicy", policies[i], "ctlDefaultValueXSL", Text("default"));
			form.Set("c", "mine").Click("Save").Open("BehindLicence.aspx?Mode=Edit&ID=1&List=" + list);
			string first = form.Value("c");
			Assert.Equal(expected[i], first + " " + form.Set("c", "typed").PostBack("c").Value("c"));
		}
	}

	[Fact]
	public void EditOptionsPlainOrXsl() {
		string[] options = { "readonly", Text("immutable"), "invisible", "hidden" };
		for (int i = 0; i < options.Length; i++) {
			string list;
			Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlAllowEdit", options[i]);
			string html = form.Set("c", "green").Click("Save").Open("BehindLicence.aspx?Mode=Edit&ID=1&List=" + list).Html.Replace("\r", "");
			Assert.Contains("<div id=\"ColourField_ctl00_MainPanel\" style=\"display:none;\">", html);
			// Read-only text shows for "readonly" and for the XSL that outputs "immutable", while
			// "hidden" alone hides the whole row.
			Assert.Equal(i < 2, html.Contains("<div id=\"ColourField_ctl00_ReadOnlyPanel\">\n<span>Green</span>"));
			Assert.Equal(i == 3, html.Contains("row.style.display = 'none';"));
		}
	}

	[Fact]
	public void PresentationSettings() {
		string list;
		Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlToolTip", "Pick one", "ctlMaxWidth", "150px", "ctlMaxHeight", "90px", "ctlHelp", "Don't ask \"Bob\"", "ctlDynamicLabel", Text("Colour's name"));
		Assert.Contains("<select name=\"ColourField$ctl00$c\" id=\"ColourField_ctl00_c\" title=\"Pick one\" style=\"width:150px;\">", form.Html);
		Assert.Contains("<DIV style='OVERFLOW-Y:scroll; height: 90px; '>", form.Html);
		// The help text is escaped for script in the handler and HTML-encoded in the alt text.
		Assert.Contains("onclick='alert(\"Don\\u0027t ask \\\"Bob\\\"\");'><img alt='Don&#39;t ask &quot;Bob&quot;' align='absmiddle' border='0' src='/_layouts/images/hhelp.gif' />", form.Html);
		Assert.Contains("row.children[0].innerHTML = 'Colour\\u0027s name';", form.Html);
	}

	[Fact]
	public void SettingsWrittenAsXslReadOtherFields() {
		string list = Guid.NewGuid().ToString("N");
		EditorTests.NewColumn(list, "First", "ctlFieldIdSuffix", "a", "ctlWebServiceURL", Feed, "ctlAutoPostBack", "on", "ctlCoverPageOnPostBack", "on");
		// Second's URL depends on First's value: blue picks shades.xml, anything else the feed.
		string url = Text("<xsl:choose><xsl:when test=\"/root/field[@name='a']/select/option/@value = 'blue'\">" + Browser.Site + "shades.xml</xsl:when><xsl:otherwise>" + Feed + "</xsl:otherwise></xsl:choose>");
		EditorTests.NewColumn(list, "Second", "ctlFieldIdSuffix", "b", "ctlWebServiceURL", url, "ctlToolTip", Text("After <xsl:value-of select=\"/root/field[@name='a']\"/>"));
		Browser form = new Browser().Open("BehindLicence.aspx?List=" + list);
		Assert.Contains("<option value=\"green\">Green</option>", form.Html.Substring(form.Html.IndexOf("SecondField")));
		Assert.Contains("onchange=\"CoverPageOnPostBack(this);setTimeout(&#39;__doPostBack(\\&#39;FirstField$ctl00$a\\&#39;", form.Html);

		// Choosing blue in First posts back, which reloads Second's choices.
		form.Set("a", "blue").PostBack("a");
		string second = form.Html.Substring(form.Html.IndexOf("SecondField"));
		Assert.Contains("<option value=\"navy\">Navy</option>", second);
		Assert.DoesNotContain("Green", second);
		Assert.Contains("title=\"After Blue\"", form.PostBack("a").Html);
	}

	[Fact]
	public void ButtonStepsThroughTheChoices() {
		string list;
		Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", "ctlDisplayButton");
		string shown = "";
		for (int i = 0; i < 4; i++) {
			// The current choice shows as the button's caption.
			shown += form.Html.Contains("value=\"Red\"") ? "Red " : form.Html.Contains("value=\"Green\"") ? "Green " : form.Html.Contains("value=\"Blue\"") ? "Blue " : "? ";
			form.PostBack("c");
		}
		// Each postback steps once and wraps after Blue. Four steps from Red end on Green, which
		// is what is saved.
		Assert.Equal("Red Green Blue Red ", shown);
		Assert.Equal("Green", Listed(form.Click("Save")));
	}

	[Fact]
	public void TypeAheadListsEarlierValuesAndTheScriptIsServed() {
		string list;
		Browser form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlMaxHeight", "60px", "ctlTypeAhead", "on");
		// Each line of a saved multi-line value becomes one type-ahead entry, with ABC listed
		// once.
		form.Set("c", "Bank of York\nABC").Click("Save").Open("BehindLicence.aspx?List=" + list).Set("c", "ABC\nO'Brien</script>").Click("Save").Open("BehindLicence.aspx?List=" + list);
		Assert.Contains("<script type=\"text/javascript\" src=\"/_layouts/ActiveField/ActiveField.js\"></script>", form.Html);
		Assert.Contains("document.getElementById('ColourField_ctl00_c').typeahead[0] = 'Bank of York';document.getElementById('ColourField_ctl00_c').typeahead[1] = 'ABC';document.getElementById('ColourField_ctl00_c').typeahead[2] = 'O\\u0027Brien\\u003c/script\\u003e';\n</script>", form.Html.Replace("\r", ""));
		Assert.Contains("function TypeAhead(textbox, promptDiv)", form.Open("_layouts/ActiveField/ActiveField.js").Html);
	}
}
