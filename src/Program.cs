/*
 * Joins the command-line arguments with single spaces into GlobalItems.CLIArguments, where
 * FormMain splits them back, then runs the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ConnectionNetworkAnalyzer
{
	internal static class Program
	{
		/// <summary>
		/// Started as: ConnectionNetworkAnalyzer.exe server login password
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			GlobalItems.CLIArguments = string.Join(" ", args);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormMain());
		}
	}
}
