using System;
using Xunit;

/// <summary>
/// The example's column page with the field's editor, and its item form, over HTTP
/// </summary>
public class EditorTests
{
	// Creates an ActiveField column in the list with the settings given as pairs of control names and values
	public static Browser NewColumn(string list, string name, params string[] settings) {
		// Settings come in name/value pairs. An odd count runs past the end of the array and
		// throws.
		Browser browser = new Browser().Open("Column.aspx?List=" + list).Set("ColumnName", name);
		for (int i = 0; i < settings.Length; i += 2)
			browser.Set(settings[i], settings[i + 1]);
		return browser.Click("Save");
	}

	[Fact]
	public void NewColumnKeepsItsSettingsAndAChangeStays() {
		string list = Guid.NewGuid().ToString("N");
		Browser browser = NewColumn(list, "Colour", "ctlWebServiceURL", "http://localhost/feed.xml", "ctlDisplayType", "ctlDisplayRadioH",
			"ctlOverwritePolicy", "ctlOverwriteAlways", "ctlAutoPostBack", "on", "ctlMaxWidth", "200px", "ctlHelp", "Pick one", "Required", "on");
		Assert.Contains("Colour</a></th>", browser.Html);

		browser.Open("Column.aspx?List=" + list + "&Field=Colour");
		Assert.Equal("http://localhost/feed.xml", browser.Value("ctlWebServiceURL"));
		Assert.Equal("ctlDisplayRadioH", browser.Value("ctlDisplayType"));
		Assert.Equal("ctlOverwriteAlways", browser.Value("ctlOverwritePolicy"));
		// A URL alone leaves the source type at XML.
		Assert.Equal("ctlDataSourceTypeXML", browser.Value("ctlDataSourceType"));
		Assert.Equal("on", browser.Value("ctlAutoPostBack"));
		// An unchecked checkbox reads as null.
		Assert.Null(browser.Value("ctlTypeAhead"));
		Assert.Equal("200px", browser.Value("ctlMaxWidth"));
		Assert.Equal("Pick one", browser.Value("ctlHelp"));
		Assert.Equal("on", browser.Value("Required"));

		// Settings left untouched must survive a later save.
		browser.Set("ctlMaxWidth", "300px").Set("ctlDisplayType", "ctlDisplayDate").Click("Save");
		browser.Open("Column.aspx?List=" + list + "&Field=Colour");
		Assert.Equal("300px", browser.Value("ctlMaxWidth"));
		Assert.Equal("ctlDisplayDate", browser.Value("ctlDisplayType"));
		Assert.Equal("http://localhost/feed.xml", browser.Value("ctlWebServiceURL"));
	}

	[Fact]
	public void DefaultTemplateLinkFillsItsSetting() {
		// The second postback acts on the page returned by the first.
		Browser browser = new Browser().Open("Column.aspx").PostBack("ctlTextMask_Default").PostBack("ctlXSLT_Default");
		Assert.Equal("(999) 999-9999", browser.Value("ctlTextMask"));
		Assert.Contains("<xsl:stylesheet", browser.Value("ctlXSLT"));
	}

	[Fact]
	public void FormatIndentsXmlAndAlertsOnBadXml() {
		Browser browser = new Browser().Open("Column.aspx").Set("ctlXSLT", "<a><b>x</b></a>").PostBack("ctlXSLT_Format");
		// Indents by two spaces. \r is stripped so line ends match on any platform.
		Assert.Equal("<a>\n  <b>x</b>\n</a>", browser.Value("ctlXSLT").Replace("\r", ""));
		Assert.DoesNotContain("Unable to format XML", browser.Html);

		browser.Set("ctlHelp", "<a>").PostBack("ctlHelp_Format");
		Assert.Contains("alert('Unable to format XML. Check the syntax and try again.');", browser.Html);
		// Bad XML is left as typed.
		Assert.Equal("<a>", browser.Value("ctlHelp"));
	}

	[Fact]
	public void ItemFormShowsTheLicenceMessageInPlaceOfTheField() {
		string list = Guid.NewGuid().ToString("N");
		NewColumn(list, "Colour", "ctlWebServiceURL", Browser.Site + "feed.xml");
		Browser browser = new Browser().Open("Item.aspx?List=" + list);
		Assert.Contains("<td class='ms-formlabel'>Colour</td><td class='ms-formbody'><strong>An error has occurred</strong><br /><b>Error:</b> <div><strong><u>Your trial license has expired.</u>", browser.Html);
		Assert.DoesNotContain("<select", browser.Html);
	}
}
