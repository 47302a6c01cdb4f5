using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The field control on the tests' behind-the-licence item form, with the settings saved by the column page
/// </summary>
public class ControlTests
{
	/// <summary>
	/// Bare XML output without a declaration, so the transform's result is markup the field reads
	/// directly.
	/// </summary>
	const string XslHead = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='xml' omit-xml-declaration='yes'/><xsl:template match='/'>";

	// A stylesheet whose template writes the output given
	public static string Text(string output) {
		return XslHead + output + "</xsl:template></xsl:stylesheet>";
	}
	public const string Sql = "Driver={PostgreSQL Unicode};Server=localhost;Database=activefield;Uid=activefield;Pwd=activefield;";
	/// <summary>
	/// Site ends with a slash, so this is the feed under the site root.
	/// </summary>
	public static readonly string Feed = Browser.Site + "feed.xml";

	// A new list with an ActiveField column "Colour" (suffix c, unless settings say otherwise), and its new item form
	public static Browser NewForm(out string list, params string[] settings) {
		// A fresh list per form keeps tests apart and makes the first saved item ID 1.
		list = Guid.NewGuid().ToString("N");
		// The suffix comes first, so a later "ctlFieldIdSuffix" in settings overrides it. Suffix c
		// gives control names ending "$c", which Name("c") finds.
		EditorTests.NewColumn(list, "Colour", new[] { "ctlFieldIdSuffix", "c" }.Concat(settings).ToArray());
		return new Browser().Open("BehindLicence.aspx?List=" + list);
	}

	public static string Options(Browser browser) {
		// Gives "value=text" per option in page order, still HTML-encoded. The leading "=" is the
		// blank option.
		return string.Join("|", Regex.Matches(browser.Html, "<option (?:selected=\"selected\" )?value=\"([^\"]*)\">([^<]*)</option>").Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value));
	}

	// The list page's value of the item saved last
	public static string Listed(Browser browser) {
		// The last value cell, as raw HTML.
		return Regex.Matches(browser.Html, "<td class=\"value\">(.*?)</td>").Cast<Match>().Last().Groups[1].Value;
	}

	[Fact]
	public void XmlSourceFetchedAndTransformed() {
		string list;
		// The feed gives red, green and blue after the blank option.
		Assert.Equal("=|red=Red|green=Green|blue=Blue", Options(NewForm(out list, "ctlWebServiceURL", Feed)));
		// The transform sees the feed as select/option and drops green.
		string transformation = Text("<select><xsl:for-each select='select/option[@value != \"green\"]'><option value='{@value}'><xsl:value-of select='.'/>*</option></xsl:for-each></select>");
		Assert.Equal("=|red=Red*|blue=Blue*", Options(NewForm(out list, "ctlWebServiceURL", Feed, "ctlXSLT", transformation)));
		// With no URL, the XSLT alone supplies the choices.
		Assert.Equal("=|a=Alpha|b=Beta", Options(NewForm(out list, "ctlXSLT", Text("<select><option value='a'>Alpha</option><option value='b'>Beta</option></select>"))));
	}

	[Fact]
	public void SqlSourceRowsWithAndWithoutTransformation() {
		string list;
		// The query orders by name, so "rose&gold" comes last.
		string[] sql = { "ctlDataSourceType", "ctlDataSourceTypeSQL", "ctlSQLConnectionString", Sql, "ctlSQLQuery", "select id, name from colours order by name" };
		Assert.Equal("=|blue=Blue|green=Green|red=Red|rose&amp;gold=Rose &amp; Gold &lt;O&#39;Neil&#39;s&gt;", Options(NewForm(out list, sql)));
		// SQL rows reach the XSLT as rowset/row/field[@name].
		string transformation = Text("<select><xsl:for-each select='rowset/row[field[@name=\"id\"] != \"red\"]'><option value='{field[@name=\"id\"]}'><xsl:value-of select='field[@name=\"name\"]'/>!</option></xsl:for-each></select>");
		Assert.Equal("=|blue=Blue!|green=Green!|rose&amp;gold=Rose &amp; Gold &lt;O&#39;Neil&#39;s&gt;!", Options(NewForm(out list, sql.Concat(new[] { "ctlXSLT", transformation }).ToArray())));
	}

	[Fact]
	public void ChoicesAreShownSavedAndListed() {
		string list;
		Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", "ctlDisplayCheckboxes");
		// The first and third checkboxes are Red and Blue.
		form.Set("c$0", "on").Set("c$2", "on").Click("Save");
		Assert.Equal("<ul style='margin: 0px; padding: 0px; border: none;'><li>Red</li><li>Blue</li></ul>", Listed(form));

		form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", "ctlDisplayRadioV");
		// Vertical radios start a new table row each, and \r is removed so the newline match
		// holds.
		Assert.Contains("</td>\n</tr><tr>\n<td><input id=\"ColourField_ctl00_c_1\" type=\"radio\"", form.Html.Replace("\r", ""));
		Assert.Equal("Green", Listed(form.Set("c", "green").Click("Save")));

		form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", "ctlDisplayRadioH");
		Assert.Contains("</td><td><input id=\"ColourField_ctl00_c_1\" type=\"radio\"", form.Html);
		Assert.Equal("Red", Listed(form.Set("c", "red").Click("Save")));

		form = NewForm(out list, "ctlWebServiceURL", Feed);
		Assert.Equal("Blue", Listed(form.Set("c", "blue").Click("Save")));
	}

	[Fact]
	public void TextDateAndRawAreShownSavedAndListed() {
		string list;
		Browser form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox");
		Assert.Equal("a &lt;b&gt;", Listed(form.Set("c", "a <b>").Click("Save")));

		form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlTextMask", "(999) 999-9999");
		Assert.Contains("pattern=\"\\([0-9][0-9][0-9]\\) [0-9][0-9][0-9]-[0-9][0-9][0-9][0-9]\" placeholder=\"(999) 999-9999\"", form.Html);
		Assert.Equal("(555) 123-4567", Listed(form.Set("c", "(555) 123-4567").Click("Save")));

		form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox", "ctlMaxHeight", "80px");
		Assert.Contains("<textarea cols=\"20\" rows=\"2\" name=\"ColourField$ctl00$c\" id=\"ColourField_ctl00_c\" style=\"height:80px;\">", form.Html);
		Assert.Equal("one<br />two", Listed(form.Set("c", "one\ntwo").Click("Save")));

		form = NewForm(out list, "ctlDisplayType", "ctlDisplayDate");
		Assert.Contains("<input type=\"date\" name=\"ColourField$ctl00$c\" id=\"ColourField_ctl00_c\" />", form.Html);
		// The expected text uses this process's culture, so the site must format dates in the same
		// one.
		Assert.Equal(new DateTime(2026, 12, 10).ToLongDateString(), Listed(form.Set("c", "2026-12-10").Click("Save")));

		form = NewForm(out list, "ctlDisplayType", "ctlDisplayRaw", "ctlXSLT", Text("<b>Hello</b>"));
		Assert.Contains("<span id=\"ColourField_ctl00_c\"><b>Hello</b></span>", form.Html);
		// Raw display posts no value, so the saved value lists empty.
		Assert.Equal("", Listed(form.Click("Save")));
	}

	[Fact]
	public void EditOpensWithTheSavedValue() {
		string list;
		Browser form = NewForm(out list, "ctlWebServiceURL", Feed);
		form.Set("c", "green").Click("Save").Open("BehindLicence.aspx?Mode=Edit&ID=1&List=" + list);
		Assert.Equal("green", form.Value("c"));
		// Display mode shows the choice's text, not its value.
		Assert.Contains("<td class='ms-formbody'>Green", form.Open("BehindLicence.aspx?ID=1&List=" + list).Html);

		form = NewForm(out list, "ctlDisplayType", "ctlDisplayTextBox");
		form.Set("c", "some text").Click("Save").Open("BehindLicence.aspx?Mode=Edit&ID=1&List=" + list);
		Assert.Equal("some text", form.Value("c"));
	}

	[Fact]
	public void SavedChoiceNoLongerInTheSource() {
		string list;
		string[] types = { "ctlDisplayDropDown", "ctlDisplayCheckboxes", "ctlDisplayRadioV" };
		string[] expected = { "<option selected=\"selected\" value=\"green\">Green (INACTIVE)</option>", "checked=\"checked\" value=\"green\" /><label for=\"ColourField_ctl00_c_2\">Green (INACTIVE)</label>",
			"value=\"green\" checked=\"checked\" /><label for=\"ColourField_ctl00_c_2\">Green (INACTIVE)</label>" };
		// Case 1 is checkboxes, where Red and Green are both saved.
		for (int i = 0; i < types.Length; i++) {
			Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", types[i]);
			if (i == 1)
				form.Set("c$0", "on");
			form.Set(i == 1 ? "c$1" : "c", i == 1 ? "on" : "green").Click("Save");
			// Clearing the URL leaves the XSLT as the only source, without green.
			form.Open("Column.aspx?List=" + list + "&Field=Colour").Set("ctlWebServiceURL", "").Set("ctlXSLT", Text("<select><option value='red'>Red</option><option value='blue'>Blue</option></select>")).Click("Save");
			form.Open("BehindLicence.aspx?Mode=Edit&ID=1&List=" + list);
			// The saved choice missing from the source is still shown selected, marked INACTIVE.
			Assert.Contains(expected[i], form.Html);
			if (i == 1)
				Assert.Equal("<ul style='margin: 0px; padding: 0px; border: none;'><li>Red</li></ul>", Listed(form.Click("Save")));
		}
	}

	[Fact]
	public void EmptyOptionalChoiceOpensAgain() {
		string list;
		foreach (string type in new[] { "ctlDisplayDropDown", "ctlDisplayRadioH" }) {
			Browser form = NewForm(out list, "ctlWebServiceURL", Feed, "ctlDisplayType", type);
			// Saving with nothing chosen must still reopen without error and offer the choices.
			form.Click("Save").Open("BehindLicence.aspx?Mode=Edit&ID=1&List=" + list);
			Assert.DoesNotContain("error", form.Html);
			Assert.Contains("value=\"blue\"", form.Html);
		}
	}
}
