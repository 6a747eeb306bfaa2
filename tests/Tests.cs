/*
 * xUnit tests that drive Form1 end to end. Open clears the log files, writes a settings file and
 * builds a form that loads it. The tests then call Check or pump the message loop. They inspect
 * the log buffer, the log file, a local netDumbster SMTP server and the file written by the alert
 * program.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Serialization;
using netDumbster.smtp;
using PingMonitor;
using Xunit;

public class Tests
{
	static Form1 Open(int port)
	{
		File.Delete("PingMonitor.log");
		File.Delete("PingMonitor.laststart.full.log");
		using (var file = File.Create("PingMonitor.settings.xml"))
			new XmlSerializer(typeof(Settings)).Serialize(file, new Settings { NodeTexts = { [0] = "127.0.0.1", [1] = "127.0.0.1" },
				PortChecks = { [0] = true }, PortTexts = { [0] = port + "" }, PingChecks = { [1] = true },
				EmailCheck = true, EmailText = "a@example.org", SmtpServerText = "127.0.0.1", SmtpPortText = port + 1 + "", SmtpSslCheck = false,
				OnlyFailedCheck = true, SendIfAviabilityRestoredCheck = true, ExecutableCheck = true, ExecutableText = "./alert.sh",
				LogToFileCheck = true, LogOnlyAlertsCheck = true, SaveInFileCheck = true,
				AutostartCheck = true, AutostartNumericUpDownValue = 1, StartInTrayCheck = true });
		return new Form1();
	}

	static string Log(Form1 form) => string.Concat(form.log.SaveToList());

	[Fact]
	public void AlertsOnceAndWhenRestored()
	{
		// Binding to port 0 and then stopping yields a free port that stays closed during the
		// first checks; the SMTP server takes the next port.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		File.WriteAllText("alert.sh", "#!/bin/sh\ntouch alert.ran");
		System.Diagnostics.Process.Start("chmod", "+x alert.sh").WaitForExit();
		File.Delete("alert.ran");
		var smtp = SimpleSmtpServer.Start(port + 1);
		var form = Open(port);
		// Host 0 is port-checked and fails each time, while host 1 is pinged on loopback and stays
		// up.
		form.Check();
		form.Check();
		Assert.Empty(smtp.ReceivedEmail);
		// The third failing check is the first to mail. With Only failed hosts set, the body holds
		// the closed-port line but no ping line.
		form.Check();
		string body = smtp.ReceivedEmail[0].MessageParts[0].BodyData;
		Assert.Contains(port + " closed", body);
		Assert.DoesNotContain("ping", body);
		// Log only alerts leaves the ALERT line as the only file entry at this point.
		Assert.Contains("ALERT", Assert.Single(File.ReadAllLines("PingMonitor.log")));
		form.Check();
		// Opening the port makes the next check report restored, which sends the second mail.
		new TcpListener(IPAddress.Loopback, port).Start();
		form.Check();
		Assert.Contains(port + " open", Log(form));
		Assert.Equal(2, smtp.ReceivedEmailCount);
		// The alert program runs as a separate process, so the test waits for its marker file.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists("alert.ran"), 5000));
	}

	[Fact]
	public void AutostartsInTrayAndKeepsSettingsAndLog()
	{
		var form = Open(1);
		form.Show();
		// Pumping messages for 1.5 s lets the 1 s autostart timer fire and the Shown handler hide
		// the form.
		for (var end = DateTime.Now.AddSeconds(1.5); DateTime.Now < end; )
			Application.DoEvents();
		Assert.False(form.Visible);
		Assert.Contains("ping OK", Log(form));
		form.Show();
		form.smtpUsernameText.Text = "u";
		// Closing saves the settings and the log, which a new form must then load back.
		form.Close();
		var next = new Form1();
		Assert.Equal("u", next.smtpUsernameText.Text);
		Assert.Equal(Log(form), Log(next));
	}

	[Fact]
	public void BufferKeepsNewestBytesAndLastLines()
	{
		var buffer = new LimitedSizeBuffer(1);
		// After one large entry and one small one, only one entry remains in the buffer.
		buffer.Add(new string('é', 524288));
		buffer.Add("b");
		Assert.Single(buffer.SaveToList());
		File.WriteAllLines("lines.log", new[] { "1", "", "2", "3" });
		buffer.LoadFromFile("lines.log", 2);
		// Loading a missing file leaves the buffer as the earlier load left it, holding the last
		// two lines of lines.log.
		buffer.LoadFromFile("missing.log", 1);
		Assert.Equal(new[] { "2\n", "3\n" }, buffer.SaveToList());
	}
}
