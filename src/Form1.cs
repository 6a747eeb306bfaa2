/*
 * Monitors up to five hosts by ping and by TCP connect on a WinForms timer, and raises alerts
 * after a set run of consecutive failures. The constructor builds the rows of controls, loads
 * PingMonitor.settings.xml into them by reflection through Transfer, and restores the earlier log.
 * Closing the form writes the controls back to the same file. Each tick runs Check, which probes
 * each host, logs through Log into the in-memory buffer and an optional file, and counts failures.
 * On an alert or a recovery, Check hands a report to Mail and may start a program.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PingMonitor
{
	public class Form1 : Form
	{
		internal PlaceholderTextBox emailText, smtpServerText, smtpPortText, smtpUsernameText, smtpPasswordText, executableText;
		/// <summary>
		/// Index i in the node, port, check and failures arrays all describe the same host row, as
		/// filled by the loop in the constructor.
		/// </summary>
		PlaceholderTextBox[] nodeTexts = new PlaceholderTextBox[5], portTexts = new PlaceholderTextBox[5];
		CheckBox smtpSslCheck, onlyFailedCheck, autostartCheck, executableCheck, emailCheck, startInTrayCheck,
			logToFileCheck, logOnlyAlertsCheck, saveInFileCheck, sendIfAviabilityRestoredCheck;
		CheckBox[] pingChecks = new CheckBox[5], portChecks = new CheckBox[5];
		NumericUpDown autostartNumericUpDown, pingPeriodNumericUpDown, pingsForAlertNumericUpDown;

		internal LimitedSizeBuffer log = new LimitedSizeBuffer(2);
		FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
		TextBox logView = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
		Button startButton = new Button { Text = "Start" };
		Timer timer = new Timer();
		/// <summary>
		/// Counts the consecutive failed checks for each host row; any successful check resets it
		/// to 0.
		/// </summary>
		int[] failures = new int[5];
		NotifyIcon tray = new NotifyIcon { Icon = SystemIcons.Application };

		public Form1()
		{
			Text = "PingMonitor";
			ClientSize = new Size(540, 680);
			for (int i = 0; i < 5; i++)
				Line(pingChecks[i] = NewCheck("Ping"), nodeTexts[i] = NewBox("Host", 200), portChecks[i] = NewCheck("Port"), portTexts[i] = NewBox("Port", 60));
			Line(emailCheck = NewCheck("E-mail alerts to"), emailText = NewBox("E-mail address", 250));
			Line(smtpServerText = NewBox("SMTP server", 200), smtpPortText = NewBox("SMTP port", 80), smtpSslCheck = NewCheck("SSL"));
			Line(smtpUsernameText = NewBox("User name", 150), smtpPasswordText = NewBox("Password", 150));
			smtpPasswordText.PasswordChar = '*';
			Line(onlyFailedCheck = NewCheck("Only failed hosts"), sendIfAviabilityRestoredCheck = NewCheck("Also when restored"));
			Line(executableCheck = NewCheck("Run program"), executableText = NewBox("Program path", 300));
			Line(new Label { Text = "Period, s", AutoSize = true }, pingPeriodNumericUpDown = NewNumber(),
				new Label { Text = "Failures for alert", AutoSize = true }, pingsForAlertNumericUpDown = NewNumber());
			Line(autostartCheck = NewCheck("Autostart after, s"), autostartNumericUpDown = NewNumber(), startInTrayCheck = NewCheck("Start in tray"));
			Line(logToFileCheck = NewCheck("Log to file"), logOnlyAlertsCheck = NewCheck("Log only alerts"), saveInFileCheck = NewCheck("Save log in file"));
			Line(startButton);
			startButton.Click += (sender, e) => StartStop();
			timer.Tick += (sender, e) => Check();
			Controls.Add(logView);
			Controls.Add(panel);

			// Without a settings file, the defaults of a new Settings are loaded instead.
			var settings = new Settings();
			if (File.Exists("PingMonitor.settings.xml"))
				using (var file = File.OpenRead("PingMonitor.settings.xml"))
					settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(file);
			Transfer(settings, false);
			log.LoadFromFile("PingMonitor.laststart.full.log", 0);
			ShowLog();
			// This timer fires once. Its interval is read after Transfer, so it uses the saved
			// delay, and the Enabled check keeps it from stopping monitoring the user already
			// started.
			var autostart = new Timer { Interval = (int)autostartNumericUpDown.Value * 1000, Enabled = settings.AutostartCheck };
			autostart.Tick += (sender, e) => { autostart.Stop(); if (!timer.Enabled) StartStop(); };
			// Start in tray: hide once shown, as Mono runs timers only for a loaded window.
			if (tray.Visible = settings.StartInTrayCheck)
				Shown += (sender, e) => Hide();
			tray.DoubleClick += (sender, e) => Show();
		}

		CheckBox NewCheck(string text) => new CheckBox { Text = text, AutoSize = true };

		PlaceholderTextBox NewBox(string hint, int width) => new PlaceholderTextBox { PlaceholderText = hint, Width = width };

		/// <summary>
		/// Minimum 1 keeps periods and the failure threshold above zero, so timer intervals are at
		/// least 1000 ms.
		/// </summary>
		NumericUpDown NewNumber() => new NumericUpDown { Minimum = 1 };

		void Line(params Control[] controls)
		{
			panel.Controls.AddRange(controls);
			// The flow break after the last control makes every Line call one row; every caller
			// passes at least one control.
			panel.SetFlowBreak(controls[controls.Length - 1], true);
		}

		/// <summary>
		/// A box still showing its hint counts as empty, so the hint text is never saved, probed or
		/// mailed.
		/// </summary>
		static string TextOf(PlaceholderTextBox box) => box.isPlaceholder ? "" : box.Text;

		// Saves each Settings property from, or loads it into, the field of its name less "Value".
		void Transfer(Settings settings, bool save)
		{
			foreach (var property in typeof(Settings).GetProperties())
			{
				// For example, AutostartNumericUpDownValue maps to autostartNumericUpDown and
				// NodeTexts maps to the nodeTexts array; case is ignored.
				var field = GetType().GetField(property.Name.Replace("Value", ""), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
				// Single controls and values are wrapped in one-element arrays, so one loop serves
				// scalar and array properties alike.
				var controls = field.GetValue(this) as Control[] ?? new[] { (Control)field.GetValue(this) };
				var values = property.GetValue(settings) as Array ?? new[] { property.GetValue(settings) };
				for (int i = 0; i < controls.Length; i++)
				{
					var box = controls[i] as PlaceholderTextBox;
					// Text boxes use Text, check boxes use Checked, and anything else uses Value.
					var value = controls[i].GetType().GetProperty(box != null ? "Text" : controls[i] is CheckBox ? "Checked" : "Value");
					if (save)
						values.SetValue(box != null ? TextOf(box) : value.GetValue(controls[i]), i);
					else if (values.GetValue(i) + "" != "")
					{
						// Empty saved values are skipped on load, leaving the hint visible; a
						// non-empty value first clears the hint so it shows as real text.
						box?.RemovePlaceholder();
						value.SetValue(controls[i], values.GetValue(i));
					}
				}
				// Array properties were written through the array they return, while a scalar was
				// written to its wrapper array and must be copied back.
				if (save && !property.PropertyType.IsArray)
					property.SetValue(settings, values.GetValue(0));
			}
		}

		void StartStop()
		{
			// The period is reread on each start, so a change takes effect after Stop and Start.
			timer.Interval = (int)pingPeriodNumericUpDown.Value * 1000;
			timer.Enabled = !timer.Enabled;
			startButton.Text = timer.Enabled ? "Stop" : "Start";
			// Runs a first check immediately rather than after a full period.
			if (timer.Enabled)
				Check();
		}

		internal void Check()
		{
			string report = "", restored = "";
			bool alert = false;
			for (int i = 0; i < 5; i++)
			{
				string host = TextOf(nodeTexts[i]), port = TextOf(portTexts[i]), line = host + ":";
				// Skipped rows keep their failure count unchanged.
				if (host == "" || !pingChecks[i].Checked && !portChecks[i].Checked)
					continue;
				bool up = true;
				if (pingChecks[i].Checked)
					line += Probe(() => new Ping().Send(host, 1000).Status == IPStatus.Success, " ping OK", " ping failed", ref up);
				if (portChecks[i].Checked)
					line += Probe(() => { using (var client = new TcpClient()) return client.ConnectAsync(host, int.Parse(port)).Wait(1000); },
						" port " + port + " open", " port " + port + " closed", ref up);
				Log(line);
				if (!up || !onlyFailedCheck.Checked)
					report += line + "\r\n";
				// Restored is reported only for a host that had reached the threshold, and this
				// test runs before its count is reset.
				if (up && failures[i] >= pingsForAlertNumericUpDown.Value)
				{
					restored += line + "\r\n";
					Log("Restored: " + line, true);
				}
				failures[i] = up ? 0 : failures[i] + 1;
				// Equality rather than >= alerts once per outage. With threshold 3, counts 1, 2
				// and 3 alert on the third failing check, 4 and later stay quiet, and the next
				// success reports restored and resets the count to 0.
				if (failures[i] == pingsForAlertNumericUpDown.Value)
				{
					alert = true;
					Log("ALERT: " + line, true);
				}
			}
			// One mail holds the report for all hosts of this check, and it has only the failed
			// lines when Only failed hosts is set.
			if (alert)
				Mail("PingMonitor alert", report);
			if (alert && executableCheck.Checked)
				try { Process.Start(TextOf(executableText)); }
				catch (Exception e) { Log("Program not started: " + e.Message, true); }
			if (restored != "" && sendIfAviabilityRestoredCheck.Checked)
				Mail("PingMonitor: restored", restored);
			ShowLog();
		}

		static string Probe(Func<bool> test, string passed, string failed, ref bool up)
		{
			// Any exception counts as a failure, such as an unresolvable host or a port text that
			// int.Parse rejects. So does a false result, or a connect not finished within 1000 ms.
			try { if (test()) return passed; }
			catch { }
			up = false;
			return failed;
		}

		void Mail(string subject, string body)
		{
			if (!emailCheck.Checked) return;
			try
			{
				// A blank or non-numeric SMTP port throws here and is logged by the catch like any
				// send failure.
				using (var client = new SmtpClient(TextOf(smtpServerText), int.Parse(TextOf(smtpPortText))) { EnableSsl = smtpSslCheck.Checked })
				{
					if (TextOf(smtpUsernameText) != "")
						client.Credentials = new NetworkCredential(TextOf(smtpUsernameText), TextOf(smtpPasswordText));
					// The alert address is used as both sender and recipient.
					client.Send(TextOf(emailText), TextOf(emailText), subject, body);
				}
			}
			catch (Exception e) { Log("E-mail not sent: " + e.GetBaseException().Message, true); }
		}

		void Log(string text, bool alert = false)
		{
			text = DateTime.Now + " " + text;
			// The buffer stores \n line ends, and ShowLog turns them into the platform newline for
			// the text box.
			log.Add(text + "\n");
			// When file logging is on, alerts always reach the file, but other lines do only when
			// Log only alerts is off.
			if (logToFileCheck.Checked && (alert || !logOnlyAlertsCheck.Checked))
				File.AppendAllText("PingMonitor.log", text + Environment.NewLine);
		}

		void ShowLog()
		{
			logView.Text = string.Concat(log.SaveToList()).Replace("\n", Environment.NewLine);
			// Moving the caret to the end and scrolling keeps the newest entry in view.
			logView.SelectionStart = logView.TextLength;
			logView.ScrollToCaret();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			var settings = new Settings();
			// Saving reads every control back, so the next start restores what was on screen at
			// close.
			Transfer(settings, true);
			using (var file = File.Create("PingMonitor.settings.xml"))
				new XmlSerializer(typeof(Settings)).Serialize(file, settings);
			if (saveInFileCheck.Checked)
				log.SaveToFile();
			// Disposing the tray icon removes it from the notification area when the form closes.
			tray.Dispose();
		}
	}
}
