using System.Threading.Tasks;
using GalvoRix;
using Microsoft.SharePoint;
using Xunit;

public class ActiveFieldTests
{
	/// <summary>
	/// Update runs before use, so each rendering test works on a field whose setting has been
	/// saved.
	/// </summary>
	static ActiveField Field(string displayType) {
		ActiveField field = new ActiveField(new SPFieldCollection(), "Test");
		field.DisplayType = displayType;
		field.Update();
		return field;
	}

	static string Html(string displayType, string savedValue) {
		// The expected outputs never contain "shown", so the HTML is built from SavedValue.
		BusinessQueryValue value = new BusinessQueryValue() { DisplayValue = "shown", SavedValue = savedValue };
		return Field(displayType).GetFieldValueAsHtml(value.ToString());
	}

	[Fact]
	public void SettingSurvivesUpdateAndUnsetSettingsHaveDefaults() {
		ActiveField field = new ActiveField(new SPFieldCollection(), "Test");
		// These are the defaults a new field reports before anything is set.
		Assert.Equal("Never", field.OverwritePolicy);
		Assert.Equal("DropDown", field.DisplayType);
		Assert.Equal("xml", field.DataSourceType);
		Assert.Equal("", field.WebServiceURL);
		field.WebServiceURL = "http://localhost/feed.xml";
		field.DisplayType = "RadioH";
		field.Update();
		Assert.Equal("http://localhost/feed.xml", field.GetCustomProperty("WebServiceURL"));
		Assert.Equal("RadioH", field.DisplayType);
		// A value set through SetCustomProperty is read back by the property without calling
		// Update.
		field.SetCustomProperty("DisplayType", "Date");
		Assert.Equal("Date", field.DisplayType);
	}

	[Fact]
	public void SettingsOfFieldsEditedAtOnceStayApart() {
		// Eight workers each make 500 fields and must read back their own URL, so no setting may
		// be shared between instances.
		Parallel.For(0, 8, n => {
			for (int i = 0; i < 500; i++) {
				ActiveField field = new ActiveField(new SPFieldCollection(), "Test");
				field.WebServiceURL = "http://localhost/" + n;
				Assert.Equal("http://localhost/" + n, field.WebServiceURL);
				field.Update();
			}
		});
	}

	[Fact]
	public void ListViewShowsEachDisplayType() {
		// The raw & makes the saved value ill-formed XML, yet the option text must still come out
		// escaped as &amp;.
		Assert.Equal("<ul style='margin: 0px; padding: 0px; border: none;'><li>One &amp; Co</li><li>Two</li></ul>", Html("Checkboxes", "<select><option value='1'>One & Co</option><option value='2'>Two</option></select>"));
		foreach (string type in new[] { "DropDown", "RadioH", "RadioV", "Button" })
			Assert.Equal("One &amp; Co", Html(type, "<select><option value='1'>One & Co</option></select>"));
		// " a<b\nc " is trimmed, the < is escaped and the newline becomes <br />.
		Assert.Equal("a&lt;b<br />c", Html("TextBox", " a<b\nc "));
		Assert.Equal("Thursday, 10 December 2026", Html("Date", "Thursday, 10 December 2026"));
		// Raw shows nothing, and a null value gives "".
		Assert.Equal("", Html("Raw", "anything"));
		Assert.Equal("", Field("DropDown").GetFieldValueAsHtml(null));
	}
}
