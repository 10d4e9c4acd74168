using System.Resources;
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
///     Base of the per-feature workers of one account (AccountTaskers). It offers the account, its
///     settings and log, and the same Warn/Info/Error shortcuts as GameElement.
/// </summary>
public abstract class Tasker
{
    private readonly LogSource logSource = LogSource.Account;

    protected Tasker(Account acc)
    {
        RefAccount = acc;
    }

    protected Tasker(Account acc, LogSource source) : this(acc)
    {
        logSource = source;
    }

    public Account RefAccount { get; protected set; }

    protected Settings Settings => RefAccount.Settings;

    protected ILogger Log => RefAccount.Log;

    protected ResourceManager rm => Resources.ResourceManager;

    /// <summary>The source that entries of this tasker are logged under when a caller passes none.</summary>
    protected virtual LogSource LogSource => logSource;

    protected void Warn(string entry, LogSource? source = null, Exception? ex = null, bool suppressReporting = false)
    {
        Log.Warn(entry, source ?? LogSource, ex, suppressReporting);
    }

    protected void WarnFmt(string format, params object[] args)
    {
        Warn(string.Format(format, args));
    }

    protected void Info(string entry, LogSource? source = null, Exception? ex = null, bool suppressReporting = false)
    {
        Log.Info(entry, source ?? LogSource, ex, suppressReporting);
    }

    protected void InfoFmt(string format, params object[] args)
    {
        Info(string.Format(format, args));
    }

    protected void Error(string entry, LogSource? source = null, Exception? ex = null, bool suppressReporting = false)
    {
        Log.Error(entry, source ?? LogSource, ex, suppressReporting);
    }
}
