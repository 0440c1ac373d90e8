// Stand-in for the maker's logging library (TELTATRO.Common), which can't be had here:
// only the members this project calls.
using System;

namespace TELTATRO.Common.Logging;

/// <summary>
/// Where the library reports errors and warnings it handles without throwing.
/// </summary>
public interface IErrorLogger
{
	void AddToErrorLog(Exception exception, string message);
	void AddWarningToErrorLog(string message, Exception? exception = null);
}
