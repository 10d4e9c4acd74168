/*
 * A logger that keeps plain and multi-line entries in lists, raises OnNewEntry, and takes messages
 * as strings, as Lazy<string> or as exceptions.
 */
namespace TorleLix.Common;

using TorleLix.Common;
using System;
using System.Collections.Generic;

public interface ILogger {
	List<LogEntry> Entries { get; }
	List<LogEntry> MultiLineEntries { get; }
	event EventHandler<GenericEventArgs<LogEntry>> OnNewEntry;
	LogEntry writeLog(string entry, LogWeight weight, LogSource source, Exception ex, bool suppressReporting);
	/// <summary>
	/// A Lazy&lt;string&gt; message is only built when its Value is read.
	/// </summary>
	LogEntry writeLog(Lazy<string> entry, LogWeight weight, LogSource source, Exception ex,
	                  bool suppressReporting);
	LogEntry writeLog(Exception ex);
	LogEntry writeLog(Exception ex, bool suppressReporting);
	void CloseLog();
}
