/*
 * Base for game objects tied to an account, giving them logging helpers that write to that
 * account's log. Each plain helper uses the element's default LogSource unless a source is passed.
 * The Fmt variants build the message with string.Format and always log with the default source and
 * no exception.
 */
using System;

namespace TorleLix.Common;

/// <summary>
///     Represents any element in the game
/// </summary>
public abstract class GameElement(string className, Account account, LogSource logSource = LogSource.Account)
    : BaseClass(className)
{
    /// <summary>
    /// The source used for every log call that names none; it is LogSource.Account unless the
    /// constructor is given another.
    /// </summary>
    private readonly LogSource logSource = logSource;

    public Account Account { get; } = account;

    /// <summary>
    /// Read through Account on each access, so it follows whatever settings object the account
    /// holds at that time.
    /// </summary>
    protected Settings Settings => Account.Settings;

    protected void Warn(string entryLazy, LogSource? source = null, Exception? ex = null,
        bool suppressReporting = false)
    {
        Account.Log.Warn(entryLazy, source ?? logSource, ex, suppressReporting);
    }

    protected void WarnFmt(string format, params object[] args)
    {
        Warn(string.Format(format, args));
    }

    protected void Info(string entryLazy, LogSource? source = null, Exception? ex = null,
        bool suppressReporting = false)
    {
        Account.Log.Info(entryLazy, source ?? logSource, ex, suppressReporting);
    }

    protected void InfoFmt(string format, params object[] args)
    {
        Info(string.Format(format, args));
    }

    protected void Error(string entryLazy, LogSource? source = null, Exception? ex = null,
        bool suppressReporting = false)
    {
        Account.Log.Error(entryLazy, source ?? logSource, ex, suppressReporting);
    }

    protected void ErrorFmt(string format, params object[] args)
    {
        Error(string.Format(format, args));
    }

    protected void Debug(string entryLazy, LogSource? source = null, Exception? ex = null,
        bool suppressReporting = false)
    {
        Account.Log.Debug(entryLazy, source ?? logSource, ex, suppressReporting);
    }

    protected void DebugFmt(string format, params object[] args)
    {
        Debug(string.Format(format, args));
    }
}
