/*
 * Builds one log record and, when reporting is enabled, sends it once to the updater's error
 * report. A report is sent for an entry that has an exception or a weight of Warn or higher. The
 * shared _sentErrors list holds a SHA-256 hash of every report text already sent, so the same text
 * is never reported twice in the process. Each top-level entry is split into one child entry per
 * text line, and those children are themselves built as multi-line entries. Children therefore
 * skip both reporting and further splitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TorleLix.Updater;
using TorleLix.Properties;

namespace TorleLix.Common
{
    /// <summary>
    /// Log Eintrag Gewichte
    /// </summary>
    public class LogEntry : BaseClass
    {
        private static readonly System.Resources.ResourceManager rm = Resources.ResourceManager;
        /// <summary>
        /// Shared by every LogEntry: lowercase hex hashes of report texts that have been sent or
        /// are being sent. A hash is removed again only when reporting throws, so that text can be
        /// sent later.
        /// </summary>
        private static readonly List<String> _sentErrors = new List<String>();
        /// <summary>
        /// Localized weight names keyed by the enum's int value, filled lazily by WeightString
        /// under a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<int, String> weightCache = new Dictionary<int, String>();
        /// <summary>
        /// Prefix put before every line after the first when a message is split into child entries.
        /// </summary>
        public const String OneIndent = "    ";

        public LogEntry(LogSource source, LogWeight weight, String entry, String name, Exception ex, bool suppressReport = false, bool showNotification = false, bool multiline = false, String settings = "") : base("LogEntry")
        {
            Settings = settings;
            Name = name;
            Source = source;
            Weight = weight;
            Entry = entry;
            Exception = ex;
            Time = DateTime.Now;
            // A suppressed entry starts out marked as sent, so it looks already reported;
            // otherwise Sent becomes true only when send succeeds.
            Sent = suppressReport;
            ShowNotification = showNotification;
            IsMultiLineEntry = multiline;

            if (!IsMultiLineEntry)
            {
                // Reports only when reporting is not suppressed, the setting is YES and the entry
                // has an exception or a weight of at least Warn.
                if (!suppressReport && GlobalSettings.Settings.SendErrorMessages == SendErrorMessage.YES)
                {
                    if ((ex != null || weight >= LogWeight.Warn))
                    {
                        // Empty user data means the report text is just the exception details
                        // followed by Entry.
                        send("", (ex != null || weight >= LogWeight.Warn));
                    }
                }
                // Only top-level entries reach this code, so only they get MultiLines; children
                // keep it null.
                List<LogEntry> children = new List<LogEntry>();
                bool first = true;
                // Splits on both CRLF and LF, so "a\nb" gives the children "a" and "    b". A
                // single-line entry still gets one child.
                foreach (string line in Entry.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                {
                    // Children are built as suppressed multi-line entries, which keeps them from
                    // reporting again or splitting themselves.
                    LogEntry child = new LogEntry(Source, Weight, first ? line : OneIndent + line, Name, Exception, true, multiline: true);
                    // Child i is shifted by i ticks, so the third line is two ticks after the
                    // first and the lines keep a distinct, ordered Time.
                    child.addTicksToTime(children.Count);
                    children.Add(child);
                    first = false;
                }
                MultiLines = children.ToArray();
            }
        }

        public String Entry { get; }
        public String Name { get; }
        public LogWeight Weight { get; }
        public String WeightString
        {
            get 
            {
                String cached;
                lock (weightCache)
                {
                    if (!weightCache.TryGetValue((int)Weight, out cached))
                    {
                        // Looks up the resource named after the enum member and falls back to the
                        // member name when no resource exists.
                        cached = rm.GetString(Weight.ToString()) ?? Weight.ToString();
                        weightCache.Add((int)Weight, cached);
                    }
                }
                return cached;
            }
        }
        public LogSource Source { get; }
        /// <summary>
        /// Resolves the resource on every read; unlike WeightString, it is not cached.
        /// </summary>
        public String SourceString => rm.GetString(Source.ToString()) ?? Source.ToString();
        public Exception Exception { get; }
        public DateTime Time { get; private set; }
        public bool Sent { get; private set; }
        public bool ShowNotification { get; private set; }
        public bool SentNotification { get; set; }
        public bool IsMultiLineEntry { get; }
        public LogEntry[] MultiLines { get; private set; }
        public String Settings { get; private set; }


        protected void addTicksToTime(long ticksToAdd)
        {
            Time = Time.AddTicks(ticksToAdd);
        }

        static private String GetHash(string input)
        {
            // Gives 64 lowercase hex characters, two per byte of the SHA-256 digest of the UTF-8
            // text.
            return string.Concat(SHA256.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }
        public void send(string userData, bool bug = false)
        {
            var reportText = userData;
            if (Exception != null)
            {
                // The exception details come before Entry, so the same message logged with
                // different exceptions hashes differently and is reported separately.
                reportText += Exception.getExceptionDetails();
            }
            reportText += Entry;

            var hashString = GetHash(reportText);

            // A quick check, taken under the lock as another thread may be adding. It is repeated
            // under the lock so two threads cannot both claim the same hash.
            lock (_sentErrors)
            {
                if (_sentErrors.Contains(hashString))
                {
                    return;
                }
            }
            lock (_sentErrors)
            {
                if (_sentErrors.Contains(hashString))
                {
                    return;
                }
                _sentErrors.Add(hashString);
            }
            try
            {
                TorleLixUpdater.Instance
                    .reportError(this, new[] { reportText });
                Sent = true;
            }
            catch (Exception)
            {
                // The hash is taken back out on failure, so a later entry with the same text can
                // try again; Sent stays false.
                lock (_sentErrors)
                {
                    _sentErrors.Remove(hashString);
                }
            }
        }
    }
}
