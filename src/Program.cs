using System;
using System.Windows.Forms;

namespace PingMonitor
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			// Form1 runs on the STA thread required by Windows Forms.
			Application.Run(new Form1());
		}
	}
}
