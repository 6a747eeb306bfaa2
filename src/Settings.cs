/*
 * Holds the monitor's form settings as plain get/set properties, with constructor defaults applied
 * to every new instance.
 */
namespace PingMonitor
{
	public class Settings
	{
		//Text
		public string EmailText { get; set; }
		public string SmtpServerText { get; set; }
		public string SmtpPortText { get; set; }
		public string SmtpUsernameText { get; set; }
		public string SmtpPasswordText { get; set; }

		/// <summary>
		/// The node and port arrays are created with five entries each, matching the constructor's
		/// loop bound of 5; NodeTexts entries start null.
		/// </summary>
		public string[] NodeTexts { get; set; } = new string[5];
		public string[] PortTexts { get; set; } = new string[5];

		//Check
		public bool SmtpSslCheck { get; set; }
		public bool OnlyFailedCheck { get; set; }

		public bool AutostartCheck { get; set; }
		public decimal AutostartNumericUpDownValue { get; set; }

		public bool ExecutableCheck { get; set; }
		public string ExecutableText { get; set; }
		public bool EmailCheck { get; set; }
		public bool StartInTrayCheck { get; set; }
		public bool LogToFileCheck { get; set; }
		public bool LogOnlyAlertsCheck { get; set; }
		public decimal PingPeriodNumericUpDownValue { get; set; }
		public decimal PingsForAlertNumericUpDownValue { get; set; }

		public bool[] PingChecks { get; set; } = new bool[5];
		public bool[] PortChecks { get; set; } = new bool[5];

		public bool SaveInFileCheck { get; set; }
		public bool SendIfAviabilityRestoredCheck { get; set; }

		/// <summary>
		/// Defaults are SSL on, autostart value 20, ping period 5, three pings for an alert, and
		/// "80" in every port slot; other flags start false and other strings null.
		/// </summary>
		public Settings() 
		{
			SmtpSslCheck = true;
			AutostartNumericUpDownValue = 20;
			PingPeriodNumericUpDownValue = 5;
			PingsForAlertNumericUpDownValue = 3;

			for(int i = 0; i < 5; i++)
			{
				PortTexts[i] = "80";

			}
		}
	};
}
