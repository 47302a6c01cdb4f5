using GalvoRix;
using Xunit;

public class ArkContextTests
{
	/// <summary>
	/// The text output method returns value-of results with no markup around them.
	/// </summary>
	const string Head = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='text'/>";

	[Fact]
	public void PlainSettingIsReturnedAsItIs() {
		Assert.Equal("200px", ArkContext.Instance.GetTransformedRoot("200px"));
		Assert.Equal("", ArkContext.Instance.GetTransformedRoot(null));
	}

	[Fact]
	public void XslSettingIsAppliedToTheRootWithNoSession() {
		// The leading space still counts as XSL. With no HttpContext the root is an empty <root/>,
		// giving "root:0".
		Assert.Equal("root:0", ArkContext.Instance.GetTransformedRoot(" " + Head + "<xsl:template match='/'><xsl:value-of select='name(*)'/>:<xsl:value-of select='count(/root/*)'/></xsl:template></xsl:stylesheet>"));
	}

	[Fact]
	public void TransformWithAnEmptyStylesheetReturnsTheXml() {
		Assert.Equal("<a/>", ArkContext.Instance.Transform("<a/>", ""));
		// Even with the default output method, the result carries no XML declaration.
		Assert.Equal("<b>x</b>", ArkContext.Instance.Transform("<a>x</a>", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><b><xsl:value-of select='a'/></b></xsl:template></xsl:stylesheet>"));
	}

	[Fact]
	public void ValidateByRegularExpression() {
		Assert.Null(ArkContext.Instance.Validate("555-1234", "^[0-9]{3}-[0-9]{4}$"));
		Assert.Equal("Not a valid value", ArkContext.Instance.Validate("55-1234", "^[0-9]{3}-[0-9]{4}$"));
	}

	[Fact]
	public void ValidateByXsl() {
		string condition = Head + "<xsl:template match='/'><xsl:if test=\"/value/select/option/@value = 'b'\">true</xsl:if></xsl:template></xsl:stylesheet>";
		Assert.Null(ArkContext.Instance.Validate("<select><option value='b'>B</option></select>", condition));
		Assert.Equal("Not a valid value", ArkContext.Instance.Validate("<select><option value='a'>A</option></select>", condition));
		// Plain text is stored as text inside value, so the path finds no option and the output is
		// empty.
		Assert.Equal("Not a valid value", ArkContext.Instance.Validate("plain text", condition));
	}

	[Fact]
	public void BrokenConditionGivesItsError() {
		Assert.NotNull(ArkContext.Instance.Validate("a", "[unclosed"));
		// A truncated stylesheet fails to load, and Validate returns that load error rather than
		// the generic reason.
		Assert.NotEqual("Not a valid value", ArkContext.Instance.Validate("a", "<xsl:stylesheet"));
	}
}
