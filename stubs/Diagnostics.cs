// Stand-in for the platform's argument checks and event log: messages go to standard error.
using System;

namespace Sage.Diagnostics
{
	public enum MessageType
	{
		Information,
		Warning,
		Error
	}

	public static class ArgumentValidator
	{
		public static void ValidateNonEmptyString(string value, string name, string source)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException(string.Format("{0}: {1} must not be empty.", source, name), name);
		}

		public static void ValidateMinIntegerValue(int value, string name, string source, int minimum)
		{
			if (value < minimum)
				throw new ArgumentException(string.Format("{0}: {1} must be at least {2}.", source, name, minimum), name);
		}
	}

	public static class EventLogger
	{
		public static void WriteMessage(string source, string message, MessageType type)
		{
			Console.Error.WriteLine("{0} {1}: {2}", type, source, message);
		}

		public static void LogException(Exception e)
		{
			Console.Error.WriteLine(e);
		}
	}
}
