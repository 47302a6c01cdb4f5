using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// A browser of the example site (started by test.sh at SITE_URL): one session, the page last loaded and its form's values.
/// </summary>
public class Browser
{
	/// <summary>
	/// Relative paths given to Open resolve against this, so its path must end with a slash.
	/// </summary>
	public static readonly Uri Site = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/");
	readonly CookieContainer cookies = new CookieContainer();
	readonly Dictionary<string, string> form = new Dictionary<string, string>();
	readonly Dictionary<string, string> buttons = new Dictionary<string, string>();
	readonly Dictionary<string, string> checkboxes = new Dictionary<string, string>();
	readonly List<string> names = new List<string>();
	public string Url;
	public string Html;

	public Browser Open(string path) {
		return Load(path, null);
	}

	// The full name of a form control whose name is, or ends with $, the one given
	public string Name(string name) {
		// Page order decides between matches. "c" finds "ColourField$ctl00$c" and "c$0" finds the
		// first checkbox of a list. When nothing matches it throws, so a mistyped name fails the
		// test at once.
		string found = names.FirstOrDefault(n => n == name || n.EndsWith("$" + name) || n.StartsWith(name + "$"));
		if (found == null)
			throw new ArgumentException("No control " + name + " on " + Url);
		return found;
	}

	/// <summary>
	/// Null for a control that is on the page but posts nothing, such as an unchecked checkbox.
	/// </summary>
	public string Value(string name) {
		string value;
		form.TryGetValue(Name(name), out value);
		return value;
	}

	// Sets a control's posted value: a radio's group to the radio's value, a checkbox to "on" (its value) or null
	public Browser Set(string name, string value) {
		// Null drops the control from the post, as unchecking does. "on" for a checkbox becomes
		// its own value attribute.
		if (value == null)
			form.Remove(Name(name));
		else
			form[Name(name)] = (value == "on" && checkboxes.ContainsKey(Name(name))) ? checkboxes[Name(name)] : value;
		return this;
	}

	public Browser Click(string button) {
		string name = Name(button);
		// Only the clicked button is posted, after the other values. A name that is not a submit
		// button throws.
		return Post(name + "=" + HttpUtility.UrlEncode(buttons[name]));
	}

	// Posts back as a LinkButton or an auto post back does
	public Browser PostBack(string target) {
		form["__EVENTTARGET"] = Name(target);
		return Post("__EVENTARGUMENT=");
	}

	Browser Post(string extra) {
		return Load(Url, string.Join("&", form.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value)).Concat(new[] { extra })));
	}

	Browser Load(string path, string body) {
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Site, path));
		request.CookieContainer = cookies;
		// Five minutes, in milliseconds.
		request.Timeout = 300000;
		if (body != null) {
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			request.GetRequestStream().Write(bytes, 0, bytes.Length);
		}
		HttpWebResponse response;
		try {
			response = (HttpWebResponse)request.GetResponse();
		} catch (WebException e) when (e.Response != null) {
			// The message keeps the error body from its first HTML comment on. When there is none,
			// IndexOf gives -1, which is clamped to 0, so all of it is kept. Failures without a
			// response, such as timeouts, propagate unchanged.
			string error = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
			throw new Exception(error.Substring(Math.Max(0, error.IndexOf("<!--"))), e);
		}
		using (response) {
			// After redirects this is the page landed on, which later posts go back to.
			Url = response.ResponseUri.PathAndQuery;
			Html = new StreamReader(response.GetResponseStream()).ReadToEnd();
		}
		form.Clear();
		buttons.Clear();
		checkboxes.Clear();
		names.Clear();
		// Quoted attribute values may contain >. A body up to the matching close tag is captured
		// only for select and textarea.
		foreach (Match m in Regex.Matches(Html, @"<(input|select|textarea)\b((?:""[^""]*""|'[^']*'|[^>""'])*)>(?:(.*?)</\1>)?", RegexOptions.Singleline)) {
			Dictionary<string, string> a = Attributes(m.Groups[2].Value);
			// A browser does not post unnamed or disabled controls.
			if (!a.ContainsKey("name") || a.ContainsKey("disabled"))
				continue;
			string name = a["name"], type = a.ContainsKey("type") ? a["type"] : "";
			names.Add(name);
			// All leading \r and then \n characters are dropped, so "\r\n\nx" is read as "x".
			if (m.Groups[1].Value == "textarea")
				form[name] = HttpUtility.HtmlDecode(m.Groups[3].Value).TrimStart('\r').TrimStart('\n');
			else if (m.Groups[1].Value == "select") {
				MatchCollection options = Regex.Matches(m.Groups[3].Value, @"<option([^>]*)>");
				// The selected option, else the first. A select with no options posts nothing.
				Match option = options.Cast<Match>().FirstOrDefault(o => o.Value.Contains("selected")) ?? options.Cast<Match>().FirstOrDefault();
				if (option != null)
					form[name] = Attributes(option.Groups[1].Value)["value"];
			} else if (type == "submit" || type == "button")
				buttons[name] = a["value"];
			else {
				// A checkbox without a value attribute posts "on". Radios and checkboxes post only
				// when checked, so among checked radios of one name the last wins.
				string value = a.ContainsKey("value") ? a["value"] : type == "checkbox" ? "on" : "";
				if (type == "checkbox")
					checkboxes[name] = value;
				if ((type != "checkbox" && type != "radio") || a.ContainsKey("checked"))
					form[name] = value;
			}
		}
		// LinkButtons post back through __doPostBack, so their targets become names PostBack can
		// find. The quote may be HTML-encoded.
		foreach (Match m in Regex.Matches(Html, @"__doPostBack\((?:'|&#39;)([^'&]+)"))
			names.Add(m.Groups[1].Value);
		return this;
	}

	/// <summary>
	/// Names are lower-cased and the first of duplicates wins. A bare attribute such as checked
	/// maps to an empty value. Only one quote group matches, so joining them gives the value.
	/// </summary>
	static Dictionary<string, string> Attributes(string tag) {
		return Regex.Matches(tag, @"([\w-]+)(?:=(?:""([^""]*)""|'([^']*)'))?").Cast<Match>()
			.GroupBy(m => m.Groups[1].Value.ToLower()).ToDictionary(g => g.Key, g => HttpUtility.HtmlDecode(g.First().Groups[2].Value + g.First().Groups[3].Value));
	}
}
