// Stand-in for the maker's logging library: writes time-stamped lines to ConnectionNetworkAnalyzer.log beside
// the program.
using System;
using System.IO;

namespace Cisco.Utility
{
	public static class Logger
	{
		private static readonly object _lock = new object();
		private static StreamWriter _writer;

		public static void Log(string pText)
		{
			lock (_lock)
			{
				if (_writer == null)
				{
					_writer = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectionNetworkAnalyzer.log"), true) { AutoFlush = true };
				}
				_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, pText);
			}
		}

		/// <summary>
		/// The four flags are taken as the callers pass them; the stand-in writes every line.
		/// </summary>
		public static void Log(string pText, bool pFlag1, bool pFlag2, bool pFlag3, bool pFlag4)
		{
			Log(pText);
		}

		public static void StopLogging()
		{
			lock (_lock)
			{
				if (_writer != null)
				{
					_writer.Dispose();
					_writer = null;
				}
			}
		}
	}
}
