// Stand-in for the maker's logging library (namespace Elralin.Logging), which is not to be had:
// it appends a time-stamped line to AppMessages.log in the current folder.
using System;
using System.IO;

namespace Elralin.Logging
{
	public static class Logger
	{
		public const string LogFile = "AppMessages.log";

		/// <summary>append msg to the log, marked as an error when isError is set</summary>
		public static void LogAppMessage(string msg, bool isError)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}",
				DateTime.Now, isError ? "ERROR" : "INFO ", msg);
			File.AppendAllText(Path.Combine(Directory.GetCurrentDirectory(), LogFile), line + Environment.NewLine);
		}
	}
}
