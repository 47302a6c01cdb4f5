// Stand-ins for two outside control libraries that can't be had: eWorld.UI's MaskedTextBox and
// BasicFrame's BDPLite date picker, as plain HTML inputs.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace eWorld.UI
{
	/// <summary>
	/// A text box whose Mask (9 = a digit, anything else itself) is the input's pattern and placeholder.
	/// </summary>
	public class MaskedTextBox : TextBox
	{
		public string Mask { get; set; }

		protected override void AddAttributesToRender(HtmlTextWriter writer) {
			base.AddAttributesToRender(writer);
			StringBuilder pattern = new StringBuilder();
			foreach (char c in Mask)
				pattern.Append(c == '9' ? "[0-9]" : ("^$\\.*+?()[]{}|/".IndexOf(c) >= 0 ? "\\" + c : c.ToString()));
			writer.AddAttribute("pattern", pattern.ToString());
			writer.AddAttribute("placeholder", Mask);
		}
	}
}

namespace BasicFrame.WebControls
{
	/// <summary>
	/// A date input that reads its posted value.
	/// </summary>
	public class BDPLite : WebControl, IPostBackDataHandler
	{
		private DateTime? selectedDate;

		public BDPLite() : base(HtmlTextWriterTag.Input) {
		}

		public bool IsNull {
			get { return selectedDate == null; }
		}

		public DateTime SelectedDate {
			get { return selectedDate ?? DateTime.MinValue; }
			set { selectedDate = value; }
		}

		public void Clear() {
			selectedDate = null;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer) {
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (!IsNull)
				writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			base.AddAttributesToRender(writer);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection) {
			DateTime date;
			if (DateTime.TryParse(postCollection[postDataKey], CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				selectedDate = date;
			else
				selectedDate = null;
			return false;
		}

		public void RaisePostDataChangedEvent() {
		}
	}
}
