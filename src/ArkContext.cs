using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Xsl;

namespace GalvoRix {

    /// <summary>
    /// Evaluates the field settings that may be written as XSL, over the saved values of the form's fields
    /// </summary>
    public class ArkContext
    {
        public static readonly ArkContext Instance = new ArkContext();

        /// <summary>
        /// A plain setting as it is; an XSL setting applied to the root document
        /// </summary>
        public string GetTransformedRoot(string setting) {
            // Null and empty both give "" rather than null, so callers always get a string back.
            if ((setting == null) || (setting == "")) { return ""; }
            // A setting counts as XSL only when its first non-blank character is "<". Leading
            // blanks are allowed, and a plain setting is returned untrimmed.
            if (!setting.Trim().StartsWith("<")) { return setting; }
            return Transform(GetRoot().OuterXml, setting);
        }

        /// <summary>
        /// The root document: a field element for each saved value that the session holds
        /// </summary>
        protected XmlDocument GetRoot() {
            XmlDocument root = new XmlDocument();
            root.AppendChild(root.CreateElement("root"));
            // With no request or no session, the root is a bare <root/>, and an XSL setting still
            // runs over it.
            if ((HttpContext.Current != null) && (HttpContext.Current.Session != null)) {
                foreach (string key in HttpContext.Current.Session.Keys) {
                    XmlElement field = CreateValueElement(root, "field", HttpContext.Current.Session[key]);
                    // The key goes in an attribute rather than the element name, so keys that are
                    // not valid XML names still fit.
                    field.SetAttribute("name", key);
                    root.DocumentElement.AppendChild(field);
                }
            }
            return root;
        }

        /// <summary>
        /// An element holding the value as XML where it parses as XML, as text otherwise
        /// </summary>
        protected XmlElement CreateValueElement(XmlDocument doc, string name, object value) {
            XmlElement element = doc.CreateElement(name);
            try {
                // InnerXml throws XmlException on markup that is not well formed, such as "a<b".
                // The text fallback then stores the value escaped. A null value becomes "".
                element.InnerXml = Convert.ToString(value);
            } catch (XmlException) {
                element.InnerText = Convert.ToString(value);
            }
            return element;
        }

        public string Transform(string xml, string xsl) {
            // An empty stylesheet returns the input unchanged.
            if ((xsl == null) || (xsl == "")) { return xml; }
            XslCompiledTransform transform = new XslCompiledTransform();
            using (XmlReader reader = XmlReader.Create(new StringReader(xsl))) {
                // XsltSettings.Default leaves script and document() off, and the null resolver
                // resolves no imports or includes.
                transform.Load(reader, XsltSettings.Default, null);
            }
            // OutputSettings is read-only, so a clone is changed. Fragment conformance lets bare
            // text or several top-level nodes be written. Omitting the declaration returns
            // "<b>x</b>" with nothing before it.
            XmlWriterSettings settings = transform.OutputSettings.Clone();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            StringWriter output = new StringWriter();
            using (XmlReader input = XmlReader.Create(new StringReader(xml)))
            using (XmlWriter writer = XmlWriter.Create(output, settings)) {
                transform.Transform(input, null, writer);
            }
            return output.ToString();
        }

        /// <summary>
        /// Returns null when the value passes the condition (XSL that outputs true, or a regular expression), else the reason
        /// </summary>
        public string Validate(string value, string condition) {
            try {
                bool valid;
                if (condition.Trim().StartsWith("<")) {
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(CreateValueElement(doc, "value", value));
                    // The condition passes only when the whole output, trimmed, is exactly "true".
                    valid = Transform(doc.OuterXml, condition).Trim() == "true";
                } else {
                    // This matches anywhere in the value unless the pattern is anchored.
                    valid = Regex.IsMatch(value, condition);
                }
                return valid ? null : "Not a valid value";
            } catch (Exception e) {
                return e.Message;
            }
        }
    }
}
