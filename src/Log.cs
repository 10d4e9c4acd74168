/*
 * Keeps named logs whose recent entries stay in memory and are appended to a text file in a logs
 * folder, falling back to an app-data folder when that folder can't be created. A static
 * dictionary maps each name to one instance, and building a log under an existing name closes and
 * replaces the older one. writeLog filters by the static minimum weight, stores the entry, writes
 * it through saveInternal either at once or in batches, then raises the instance and static
 * events. saveInternal rolls the file over once it reaches the size limit, and Close shuts every
 * registered log.
 */
using System.Diagnostics.CodeAnalysis;
using TorleLix.Updater;
using TorleLix.Utilities;
using System.Text;

namespace TorleLix.Common;

public class Log : BaseClass, ILogger
{
	/// <summary>
	/// The in-memory list is trimmed back to MAX_ENTRIES once it exceeds MAX_ENTRIES +
	/// SAVE_BATCH_SIZE, so at most 1005 entries are held.
	/// </summary>
	public const int MAX_ENTRIES = 1000;
	public const int SAVE_BATCH_SIZE = 5;
	/// <summary>
	/// Set once creating ./logs throws UnauthorizedAccessException; from then on every log writes
	/// into the app-data logs folder.
	/// </summary>
	private static bool AppDataLogging = false;
	public static bool GlobDeb { get; set; } = false;

	/// <summary>
	/// Keyed by Name with "/" already replaced by "_"; the static writeLog normalizes its lookup
	/// the same way.
	/// </summary>
	private readonly static Dictionary<string, Log> _logObjects = new();
	private static LogWeight _minWeight;
	private readonly bool writeDirectlyToDisk;

	private string _name;
	private StreamWriter _writer;

	/// <summary>
	/// The General log notifies and writes directly to disk. With GLOBALDEBUG on, everything down
	/// to UnderTrace passes; otherwise NotifyLevel applies, which the Minweight setter ignores if
	/// it is below Info.
	/// </summary>
	static Log()
	{
		GeneralLog = new Log("General", true, true);
		if (GlobalSettings.Settings.GLOBALDEBUG)
		{
			GlobDeb = true;
		}
		if (GlobalSettings.Settings.GLOBALDEBUG)
		{
			Minweight = LogWeight.UnderTrace;
		}
		else
		{
			Minweight = GlobalSettings.Settings.NotifyLevel;
		}
	}

	/// <summary>
	/// Errors are reported through the updater instead of thrown; a failure before the final Add
	/// leaves this instance unregistered.
	/// </summary>
	public Log(string name, bool notify, bool writeDirectlyToDisk = false)
		: base(nameof(Log))
	{
		this.writeDirectlyToDisk = writeDirectlyToDisk;
		try
		{
			Name = name;
			ShowNotifications = notify;
			// The older log's writer is closed before this one opens the same file.
			if (_logObjects.TryGetValue(Name, out Log l))
			{
				l._writer?.Close();

				_logObjects.Remove(Name);
			}

			Entries = new List<LogEntry>();
			WriteStartHeader();

			_logObjects.Add(Name, this);
		}
		catch (Exception ex)
		{
			TorleLixUpdater.Instance.reportError(new LogEntry(LogSource.Core, LogWeight.Error,
					"Fehler in Log!", "HeavyLogEx", ex));
		}
	}
	public event EventHandler<GenericEventArgs<LogEntry>> OnNewEntry;
	public static event EventHandler<GenericEventArgs<LogEntry>> OnAnyNewEntry;
	public static ILogger GeneralLog { get; }

	public string Name
	{
		get => _name;
		// Keeps the name usable as a file name and matching the normalized lookups elsewhere in
		// the class.
		private set => _name = value.Replace("/", "_");
	}

	public static Log[] LogObjects => _logObjects.Values.ToArray();

	public static LogWeight Minweight
	{
		get
		{
			// Without GLOBALDEBUG, a stored weight below Info is replaced with Debug on
			// read.
			if (_minWeight < LogWeight.Info)
			{
				if (GlobalSettings.Settings?.GLOBALDEBUG != true)
				{
					_minWeight = LogWeight.Debug;
				}
			}
			return _minWeight;
		}
		set
		{
			// Weights below Info are ignored unless GLOBALDEBUG is on.
			if (value >= LogWeight.Info || GlobalSettings.Settings?.GLOBALDEBUG == true)
			{
				_minWeight = value;
			}
		}
	}

	public bool ShowNotifications { get; }
	public List<LogEntry> Entries { get; }
	/// <summary>
	/// Flattens a copy of Entries into their individual lines.
	/// </summary>
	public List<LogEntry> MultiLineEntries
		=> Entries.ToList().SelectMany(e => e.MultiLines).ToList();

	public LogEntry writeLog(Lazy<string> entry, LogWeight weight,
		LogSource source, Exception ex, bool suppressReporting)
	{
		// Thread-abort exceptions are dropped without logging, and the call returns null.
		if (ex != null && ex is ThreadAbortException)
		{
			return null;
		}

		try
		{
			// The Lazy text is only built when the weight passes the filter; GLOBALDEBUG lets
			// every weight through.
			if (weight >= Minweight || GlobalSettings.Settings.GLOBALDEBUG)
			{
				var entryStr = entry.Value.Trim('\n');
				LogEntry newEntry = new LogEntry(source,
					weight,
					entryStr,
					Name,
					ex,
					suppressReporting,
					ShowNotifications,
                    settings: CreateSettingsForLogEntry(weight));

				// Adding, writing and trimming happen under the list lock. Example: a buffered log
				// reaching 1006 entries saves the oldest 6 and keeps 1000.
				lock (Entries)
				{
					Entries.Add(newEntry);
					if (writeDirectlyToDisk)
					{
						// Each entry reaches the file at once, so trimming only discards memory
						// copies.
						saveInternal([newEntry]);
						if (Entries.Count > (MAX_ENTRIES + SAVE_BATCH_SIZE))
						{
							Entries.RemoveRange(0, Entries.Count - MAX_ENTRIES);
						}
					}
					else
					{
						if (Entries.Count > (MAX_ENTRIES + SAVE_BATCH_SIZE))
						{
							saveInternal(Entries.GetRange(0, Entries.Count - MAX_ENTRIES));
							Entries.RemoveRange(0, Entries.Count - MAX_ENTRIES);
						}
					}
				}

				// Events are raised outside the lock, after the entry is stored.
				BaseProgram.InvokeEvent(OnNewEntry, this, new GenericEventArgs<LogEntry> { Value = newEntry });
				BaseProgram.InvokeEvent(OnAnyNewEntry, this, new GenericEventArgs<LogEntry> { Value = newEntry });

				return newEntry;
			}
		}
		catch (Exception ex2)
		{
			// Failures here go to the updater's error report rather than back into this log.
			TorleLixUpdater.Instance.reportError(new LogEntry(LogSource.Core,
					LogWeight.Error, "Fehler in WriteLog! - LogEntry", "errorLogEx", ex2));
		}

		// Null means the entry was filtered out or logging failed.
		return null;
	}

	public LogEntry writeLog(string entry, LogWeight weight, LogSource source,
		Exception ex, bool suppressReporting)
	{
		// Wraps the finished string in a Lazy so both overloads share one filtering path.
		return writeLog(new Lazy<string>(() => entry),
			weight,
			source,
			ex,
			suppressReporting);
	}

	public LogEntry writeLog(Exception ex)
	=> writeLog(ex.Message, LogWeight.Error, LogSource.Core, ex, false);

	public LogEntry writeLog(Exception ex, bool suppressReporting = false)
		=> writeLog(ex.Message, LogWeight.Error, LogSource.Core, ex, suppressReporting);

	public void CloseLog()
	{
		if (_writer?.BaseStream != null)
		{
			using (_writer)
			{
				// Writes every entry still held in memory (direct-to-disk logs wrote theirs already),
				// then the footer, before the writer is disposed.
				if (!writeDirectlyToDisk)
					saveInternal(MultiLineEntries);

				try
				{
					_writer.WriteLine(@"######################### Closed ############################");
				}
				catch (Exception)
				{
					/* may be insufficient rights */
				}
			}
		}

		_writer?.Close();
	}

	/// <summary>
	/// Does nothing when no log is registered under the name ("/" read as "_", as the constructor stores it).
	/// </summary>
	public static void writeLog(string logname, string entry,
		LogWeight weight, LogSource source, Exception ex = null,
		bool suppressReporting = false)
	{
		if (_logObjects.TryGetValue(logname.Replace("/", "_"), out var log))
		{
			log.writeLog(entry, weight, source, ex, suppressReporting);
		}
	}

	/// <summary>
	/// Only Error and above get a settings snapshot: the anonymized global settings plus, for logs
	/// other than General, those of the first account whose Block normalizes to this Name. Lower
	/// weights get an empty string.
	/// </summary>
	private string CreateSettingsForLogEntry(LogWeight weight)
	{
		string settings = "";

		if (weight >= LogWeight.Error)
		{
			settings = GlobalSettings.Settings.Anonymize().ToString();

			if (GeneralLog != null && this != GeneralLog) // null while the General log itself is built
			{
				Settings set = Bot.CurrentBot.ThreadSafeAccounts
					.Where(a => a.Settings.Block.Replace("/", "_") == Name)
					.Select(a => a.Settings)
					.FirstOrDefault();

				settings += Environment.NewLine + set?.Anonymize();
			}
		}

		return settings;
	}
	
	/// <summary>
	/// Closes every registered log; they stay in the registry.
	/// </summary>
	public static void Close()
	{
		foreach (var logObject in _logObjects.Values)
		{
			logObject.CloseLog();
		}
	}

	/// <summary>
	/// Creates ./logs when needed; if that is denied, every log switches to the app-data folder.
	/// Invalid characters are trimmed only from the ends of Name. Example: "Main" gives
	/// ./logs/Main.log, or app-data/logs/Main.log after the fallback.
	/// </summary>
	private string GetLogName()
	{
		if (!Directory.Exists("logs"))
		{
			if(!AppDataLogging || !Directory.Exists(Path.Combine(CommonConstants.PathAppDataTorleLix, "logs")))
			{
                try
				{
					Directory.CreateDirectory("logs");
				}
				catch (UnauthorizedAccessException)
				{
					AppDataLogging = true;
					Directory.CreateDirectory(Path.Combine(CommonConstants.PathAppDataTorleLix, "logs"));
				}
            }
		}

		var blockname = Name.Trim(System.IO.Path.GetInvalidFileNameChars());
		blockname = blockname.Trim(System.IO.Path.GetInvalidPathChars());

		if (!AppDataLogging)
		{
			return $".{Path.DirectorySeparatorChar}logs{Path.DirectorySeparatorChar}{blockname}.log";
		}
		else
		{
			return Path.Combine(CommonConstants.PathAppDataTorleLix, "logs", blockname + ".log");
        }
    }

	/// <summary>
	/// Opens the file for appending with AutoFlush, so each write reaches the file at once, then
	/// writes a banner with name, start time and version.
	/// </summary>
	private void WriteStartHeader()
	{
		try
		{
			var logFile = GetLogName();

			if (_writer != null && _writer.BaseStream != null)
			{
				_writer.Close();
			}
			_writer = new StreamWriter(logFile, true, Encoding.Default, 1024) { AutoFlush = true };
			_writer.WriteLine(@"#####################################################");
			_writer.WriteLine(@"#### " + TorleLix.Properties.Resources.LogFor + ": " + Name);
			_writer.WriteLine(@"#### " + TorleLix.Properties.Resources.LogStart + $": {DateTime.Now}");
			_writer.WriteLine(@"#### " + TorleLix.Properties.Resources.BotVersion + ": " + BaseProgram.VersionIdentifier);
			_writer.WriteLine(@"#####################################################");
		}
		catch (Exception ex)
		{
			// Later entries go nowhere: a direct-to-disk log would otherwise open the file again for
			// this error entry, fail and log it again without end.
			_writer = new StreamWriter(Stream.Null);
			writeLog(string.Format(TorleLix.Properties.Resources.WriteLogFileError, ex.Message),
				LogWeight.Error,
				LogSource.Core,
				null,
				false);
		}
	}

	/// <summary>
	/// When the current file has reached MaxLogBytesCount (0 or less disables this), it is closed,
	/// renamed with a _yyyyMMddHHmmss suffix, and surplus history files are deleted. The size is
	/// checked again under the writer lock before renaming.
	/// </summary>
	private void saveInternal(List<LogEntry> toSaveList)
	{
		if (GlobalSettings.Settings.MaxLogBytesCount > 0)
		{
			if (_writer?.BaseStream != null && _writer?.BaseStream.Length >= GlobalSettings.Settings.MaxLogBytesCount)
			{
				bool startNewFile = false;
				var logFile = GetLogName();
				var directory = Path.GetDirectoryName(logFile);
				var name = Path.GetFileNameWithoutExtension(logFile) + "_";
				lock (_writer)
				{
					if (GlobalSettings.Settings.MaxLogBytesCount > 0
						&& _writer.BaseStream != null
						&& _writer.BaseStream.Length >= GlobalSettings.Settings.MaxLogBytesCount)
					{
						_writer.Close();
						_writer = null;
						File.Move(logFile,
							$"{Path.GetDirectoryName(logFile)}"
							+ Path.DirectorySeparatorChar
							+ name
							+ DateTime.Now.ToString("yyyyMMddHHmmss")
							+ Path.GetExtension(logFile));
						startNewFile = true;
					}
				}

				if (startNewFile)
				{
					// History files are found by the name_ prefix; the newest
					// MaxHistoryLogFileCount by write time survive. Example: a limit of 3 with 5
					// files deletes the 2 oldest.
					foreach (var file in new DirectoryInfo(directory)
						.EnumerateFiles(name + "*")
						.OrderByDescending(file => file.LastWriteTime)
						.Skip(GlobalSettings.Settings.MaxHistoryLogFileCount))
					{
						try
						{
							file.Delete();
						}
						catch (Exception ex)
						{
							GeneralLog.writeLog("Couldn't discard old log files. Reason: " + ex.Message,
								LogWeight.Error, LogSource.Core, ex);
						}
					}
				}
			}
		}

		// After a roll-over _writer is null, so a fresh file with a new header is opened before
		// writing.
		if (_writer != null)
		{
			lock (_writer)
			{
				if (_writer?.BaseStream == null)
				{
					WriteStartHeader();
				}
			}
		}
		else
		{
			WriteStartHeader();
		}

		var sb = new StringBuilder();

		// Each entry becomes "yyyyMMdd HH:mm:ss Weight Source text" plus any exception details,
		// written one at a time; a failed write silently abandons the rest of the list.
		foreach (var entry in toSaveList)
		{
			sb.Append(entry.Time.ToString("yyyyMMdd HH:mm:ss"));
			sb.Append(" ");
			sb.Append(entry.Weight.ToString());
			sb.Append(" ");
			sb.Append(entry.Source.ToString());
			sb.Append(" ");
			sb.Append(entry.Entry);
			sb.AppendLine();

			if (entry.Exception != null)
			{
				sb.AppendLine(entry.Exception.getExceptionDetails());
			}

			lock (_writer)
			{
				try
				{
					_writer.Write(sb.ToString());
				}
				catch (Exception)
				{
					return;
				}
			}

			sb.Clear();
		}
	}

	/// <summary>
	/// Exports the given entries to a separate file in the same line format, overwriting it and
	/// writing exception details after each line.
	/// </summary>
	public static void saveLogEntries(IEnumerable<LogEntry> entries, string filename)
	{
		using (var sw = new StreamWriter(filename))
		{
			foreach (var entry in entries)
			{
				sw.Write(entry.Time.ToString("yyyyMMdd HH:mm:ss"));
				sw.Write(" ");
				sw.Write(entry.Weight.ToString());
				sw.Write(" ");
				sw.Write(entry.Source.ToString());
				sw.Write(" ");
				sw.Write(entry.Entry);
				sw.WriteLine();

				sw.WriteLine(entry.Exception.getExceptionDetails());
			}
		}
	}
}
