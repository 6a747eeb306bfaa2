/*
 * Shows grey italic hint text in an empty text box and swaps it for regular text when the box
 * gains focus. The isPlaceholder flag records whether the current Text is the hint, and any text
 * change clears it, so code that shows the hint must set the flag after changing Text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PingMonitor
{
	public class PlaceholderTextBox : TextBox
	{
		private string placeholderText;
		public bool isPlaceholder = true;
		public string PlaceholderText
		{
			get { return placeholderText; }
			set
			{
				placeholderText = value;
				SetPlaceholder();
			}
		}

		private void SetPlaceholder()
		{
			if (string.IsNullOrEmpty(this.Text))
			{
				this.Text = PlaceholderText;
				this.ForeColor = Color.Gray;
				this.Font = new Font(this.Font, FontStyle.Italic);
				// Set after assigning Text, because that assignment raises OnTextChanged, which
				// clears the flag.
				isPlaceholder = true;
			}
		}

		public void RemovePlaceholder()
		{
			if (isPlaceholder)
			{
				this.Text = "";
				this.ForeColor = SystemColors.WindowText;
				this.Font = new Font(this.Font, FontStyle.Regular);
				isPlaceholder = false;
			}
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			SetPlaceholder();
		}
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			isPlaceholder = false;
		}
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			RemovePlaceholder();
		}
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			SetPlaceholder();
		}
	}
}
