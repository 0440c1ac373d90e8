// Stand-in for the maker's logging library (TELTATRO.Common), which can't be had here:
// an IErrorLogger that writes to the console's error stream.
using System;
using TELTATRO.Common.Logging;

namespace TELTATRO.Common.SimpleLogging.Console;

public class ConsoleErrorLogger : IErrorLogger
{
	public void AddToErrorLog(Exception exception, string message)
		=> System.Console.Error.WriteLine($"ERROR: {message}{Environment.NewLine}{exception}");

	public void AddWarningToErrorLog(string message, Exception? exception = null)
		=> System.Console.Error.WriteLine(exception is null
			? $"WARNING: {message}"
			: $"WARNING: {message}{Environment.NewLine}{exception}");
}
