/*
 * Shares one ConnectionServer instance across the application and provides exit and help helpers.
 * FinalExit can ask the user to confirm, then stops logging, closes and disposes that server's
 * database connection if one exists, and ends the process. OpenHelpFile opens an HTML help page
 * from the Help folder beside the executable and reports each failure in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Cisco.Unity.Connection;

namespace ConnectionNetworkAnalyzer
{
	public static class GlobalItems
	{
		internal static ConnectionServer CurrentConnectionServer = new ConnectionServer();
		internal static string CLIArguments { get; set; }
		
		internal static void FinalExit(bool pAskToExit)
		{
			// Answering No returns before anything is shut down, so logging and the connection
			// stay active.
			if (pAskToExit && MessageBox.Show("Are you sure you want to exit?",  "Exit application?", MessageBoxButtons.YesNo) == DialogResult.No)
				return;
			Cisco.Utility.Logger.StopLogging();
			if (CurrentConnectionServer.CxnDbConnection != null)
			{
				// Close or dispose errors are swallowed so the process still exits.
				try
				{
					CurrentConnectionServer.CxnDbConnection.Close();
					CurrentConnectionServer.CxnDbConnection.Dispose();
				}
				catch { }
			}
			try
			{
				// The exit code is 0 even if closing the connection failed.
				Environment.Exit(0);
			}
			catch { }
		}
	
		internal static void OpenHelpFile()
		{
			// Concatenation turns the parent DirectoryInfo into the executable's folder path.
			string helpFileToOpen = Directory.GetParent(Application.ExecutablePath) + @"\Help\ConnectionNetworkAnalyzer.htm";
			if (File.Exists(helpFileToOpen))
			{
				try
				{
					// The shell opens the .htm file with its default handler.
					Process.Start(helpFileToOpen);
				}
				catch (FileNotFoundException) { MessageBox.Show("Error launching help file, file not found: " + helpFileToOpen); }
				catch (ObjectDisposedException ode) { MessageBox.Show("Error launching help file, object disposed: " + ode.Message); }
				catch (System.ComponentModel.Win32Exception w32e) { MessageBox.Show("Error launching help file, Win32Exception: " + w32e.Message); }
			}
			else
				MessageBox.Show("Help file not found under install directory");
		}
	}
}
