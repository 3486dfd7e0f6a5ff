/*
 * Fills connection and time-range settings from up to seven positional command-line arguments,
 * keeping defaults for any missing, then opens the main window with them.
 */
using System;
using System.Windows;

namespace CMSEventReader
{
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			var inputArgs = e.Args;
			string host = "";
			string port = "80";
			string user = "admin";
			string password = "admin";
			string macAddresses = "";
			string startTime = "0001/01/01 00:00:00";
			string endTime = "0001/01/01 00:00:00";
			if (inputArgs.Length > 0)
				host = inputArgs[0];
			if (inputArgs.Length > 1)
				port = inputArgs[1];
			if (inputArgs.Length > 2)
				user = inputArgs[2];
			if (inputArgs.Length > 3)
				password = inputArgs[3];
			if (inputArgs.Length > 4)
				macAddresses = inputArgs[4];
			if (inputArgs.Length > 5)
				startTime = inputArgs[5];
			if (inputArgs.Length > 6)
			{
				endTime = inputArgs[6];
				// An end time later than now is clamped to the current time; Convert.ToDateTime
				// throws if the argument cannot be parsed.
				if (Convert.ToDateTime(endTime) > DateTime.Now)
					endTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
			}
			base.OnStartup(e);
			MainWindow mainWindow;
			// A lone host argument still selects the parameterized constructor, with defaults for
			// the rest.
			if (inputArgs.Length > 0)
				mainWindow = new MainWindow(host, port, user, password, macAddresses, startTime, endTime);
			else
				mainWindow = new MainWindow();
			mainWindow.Show();
		}
	}
}
