using System;

namespace LorbeRel
{
	/// <summary>
	/// Ordered from Fatal = 0 up to Trace = 5, so a lower value means a more severe level.
	/// </summary>
	public enum LogLevelType
	{
		Fatal = 0,
		Error,
		Warn,
		Info,
		Debug,
		Trace,
	}

	public interface ILoggerTool
	{
		void Error(Exception ex);
		void Error(string message);
		void Error(string message, bool DebugLog);
		void Info(string message);
		void Debug(string message);
		void Fatal(string message);
		void Log(string message, LogLevelType level);

		/// <summary>
		/// Log the current instance of system exception crash.
		/// This will normally be called during last catch of unity application
		/// </summary>
		/// <param name="message">Message.</param>
		void LogCrash(string message="");
	}
}
