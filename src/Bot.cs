/*
 * Keeps the process-wide collections of game accounts and sf-accounts, loaded from the shared ini
 * file, and drives bulk operations on them. A single lazily created instance is reached through
 * CurrentBot; its constructor starts a periodic progress-saving timer, hooks settings changes to
 * rebuild the notification mail timer, and reloads accounts whenever the ini file is reloaded. The
 * account list is guarded by a reader-writer lock: readers take array snapshots through
 * ThreadSafeAccounts, while adding and removing take the writer lock and then raise the add,
 * remove and status-change events. Login, start and stop of many accounts are spread over separate
 * threads with configured waits.
 */
using System.Net.Mail;
using System.Text;
using System.Threading;
using static System.Math;
using TorleLix.ServerCommunication.SSO;
using TorleLix.Utilities;

using Thread = System.Threading.Thread;

namespace TorleLix.Common;

public class Bot
{
    /// <summary>
    /// Single instance, created on the first access of CurrentBot.
    /// </summary>
    private static Bot _bot;
    /// <summary>
    /// Replaced on every settings change; stays unset while the notification interval is zero.
    /// </summary>
    private System.Timers.Timer _emailNotifications;
    /// <summary>
    /// Filled from sections named with the SSO: prefix by LoadSfAccountsFromIni.
    /// </summary>
    public readonly List<SfAccount> SfAccounts = new();

    /// <summary>
    /// Guards Accounts: readers take snapshots, while adding and removing take the writer lock.
    /// </summary>
    private readonly ReaderWriterLock _lock = new();
    public List<Account> Accounts { get; } = new();

    private Bot()
    {
        Guild.load();
        StatsTimer = new System.Timers.Timer(45 * 60 * 1000); //45 minutes
        // Each tick stores the logged-in accounts' progress history that the daily progress mail compares.
        StatsTimer.Elapsed += (_, _) => { foreach (var acc in ThreadSafeAccounts.Where(a => a.IsLoggedIn)) acc.SaveProgress(); };
        StatsTimer.Start();
        BaseProgram.Instance.ProcessMessageLoop();
        GlobalSettings.Settings.OnChanged += Settings_OnChanged;
        // Called once directly so the notification timer matches the current settings before any
        // change event arrives.
        Settings_OnChanged(null, null);
        BaseProgram.Instance.ProcessMessageLoop();
        // An ini reload re-runs load, which drops accounts whose section vanished and adds new
        // ones.
        IniFile.Instance.OnReload += IniFile_OnReload;
    }

    public static Bot CurrentBot
    {
        get
        {
            // After the instance is created, load is attempted; a false result leads to restoring
            // a backup of the ini that passes validateAccountsInIni and reloading it, and the
            // outcome is logged either way.
            if (_bot == null)
            {
                _bot = new Bot();
                if (!_bot.load())
                    if (!IniFile.Instance.RestoreBackup(IniFile.Instance.FileName, validateAccountsInIni))
                        Log.GeneralLog
                           .writeLog(
                                "Tried loading backups, but all were considered invalid so I go with the original one.",
                                LogWeight.HeavyError, LogSource.Core, null, true);
                    else
                    {
                        Log.GeneralLog
                           .writeLog("Loaded backup because the original Acc.ini was considered invalid!",
                                LogWeight.HeavyError, LogSource.Core, null, true);
                        IniFile.Instance.Reload();
                    }
            }

            return _bot;
        }
    }

    private System.Timers.Timer StatsTimer { get; }

    [Obsolete("GlobalSettings.Settings benutzen")]
    public GlobalSettings Settings => GlobalSettings.Settings;

    public Account[] ThreadSafeAccounts
    {
        get
        {
            // A timeout of -1 waits indefinitely; returning an array copy lets callers enumerate
            // while other threads add or remove accounts.
            _lock.AcquireReaderLock(-1);
            try
            {
                return Accounts.ToArray();
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }
    }

    public event EventHandler<GenericEventArgs<Tuple<Account, TypeOfAccountChange>>> OnAccountStatusChanged;
    public event EventHandler<GenericEventArgs<KeyValuePair<Account, bool>>> OnAddAccount;
    public event EventHandler<GenericEventArgs<Account>> OnRemoveAccount;
    public event EventHandler<GenericEventArgs<Account>> OnSfAccountLinkError;

    private static bool validateAccountsInIni(string inifilename)
    {
        // The candidate file is loaded into a separate IniFile, so the live instance is untouched;
        // it is valid only if every section passes validateAccountSection, and checking stops at
        // the first failure. It reads through _bot, so the instance must exist first.
        var iniFile = new IniFile(false);
        iniFile.Load(inifilename);
        var returnValue = true;
        foreach (var iniSection in iniFile.Sections)
        {
            if (!_bot.validateAccountSection(iniSection))
            {
                returnValue = false;
                break;
            }
        }
        iniFile.Close();
        return returnValue;
    }

    private void IniFile_OnReload(object sender, EventArgs e)
    {
        load();
    }

    public bool load()
    {
        // Accounts whose ini section has disappeared are logged out, removed and announced before
        // new sections are read.
        foreach (var a in ThreadSafeAccounts)
            if (IniFile.Instance.GetSection(a.Settings.Block) == null)
            {
                a.logout();
                deleteAccountInternal(a);
                OnRemoveAccount?.Invoke(this, new GenericEventArgs<Account> { Value = a });
            }

        LoadSfAccountsFromIni();
        loadAllCharactersFromIni();
        BaseProgram.Instance.ProcessMessageLoop();
        return true;
    }

    /// <summary>
    ///     Loads all sf-accounts from an AcccountsIni into the SfAccounts-List
    /// </summary>
    private void LoadSfAccountsFromIni()
    {
        foreach (var iniSection in IniFile.Instance.Sections)
        {
            if (!IsIniBlockSsoBlock(iniSection))
                continue;
            // Sections already loaded are skipped, so a reload adds only new sf-accounts.
            if (SfAccounts.Any(a => string.Equals(a.Settings.Block, iniSection.Name, StringComparison.OrdinalIgnoreCase)))
                continue;

            // When parsing gives null, the section is logged as invalid and skipped.
            var creds = SFAccountCredentials.Parse(iniSection.GetKey("CREDENTIALS")?.Value);
            if (creds == null)
            {
                Log.GeneralLog.Error("Ini file contained an invalid sf-account: " + iniSection.Name, LogSource.Core);
                continue;
            }

            // The section name, including its SSO: prefix, becomes the settings block.
            var sett = new SsoAccountSettings(iniSection.Name);

            var acc = new SfAccount(creds)
            {
                Settings = sett
            };
            SfAccounts.Add(acc);
            BaseProgram.Instance.ProcessMessageLoop();
        }
    }

    /// <summary>
    ///     Loads all game accounts form an AccountsIni into the Accounts-List
    /// </summary>
    private void loadAllCharactersFromIni()
    {
        foreach (var s in IniFile.Instance.Sections)
        {
            // Special blocks, sections already loaded as accounts, SSO blocks and sections without
            // an address are skipped.
            if (!IniFile.isSpecialBlock(s.Name)
                && !ThreadSafeAccounts.Any(tmp => tmp.Settings.Block == s.Name))
            {
                if (IsIniBlockSsoBlock(s))
                    continue;

                if (!validateAccountSection(s))
                    continue;
                var account = new Account(new Settings(s.Name));
                // The account is added only when it resolved a server and both its address and the
                // server URL are set; addAccount then starts it if Autologin is on.
                if (account.Server != null && !string.IsNullOrEmpty(account.Settings.Address)
                                           && !string.IsNullOrEmpty(account.Server.Url))
                    addAccount(account);
            }

            BaseProgram.Instance.ProcessMessageLoop();
        }
    }

    private bool validateAccountSection(IniFile.IniSection s)
    {
        // Only non-special sections that are not yet loaded are checked; every other section
        // counts as valid.
        if (!IniFile.isSpecialBlock(s.Name)
            && !ThreadSafeAccounts.Any(tmp => tmp.Settings.Block == s.Name))
        {
            // The ini key for the address is taken from the SettingAttribute on Settings.Address,
            // so it follows that mapping instead of a fixed string.
            var atrAddress = typeof(Settings).GetProperty(nameof(Common.Settings.Address))
                                             ?.GetCustomAttributes(false).OfType<SettingAttribute>()
                                             .FirstOrDefault()?.Key;

            var address = s.GetKey(atrAddress)?.Value;

            if (string.IsNullOrEmpty(address))
            {
                Log.GeneralLog.writeLog("Couldn't add account because of empty adress on " + s.Name
                                        + Environment.NewLine
                                        + "Debug:" + s.Name + ", ini section stuff count: "
                                        + s.Keys.Count
                                        + Environment.NewLine
                                        + "StackTrace: " + Environment.StackTrace, LogWeight.Debug,
                    LogSource.Core, null, true);
                return false;
            }
        }

        return true;
    }

    private static bool IsIniBlockSsoBlock(IniFile.IniSection s)
    {
        // The prefix check is case-sensitive.
        return s.Name.StartsWith("SSO:");
    }

    private void Settings_OnChanged(object sender, SettingsChangedEventArgs e)
    {
        // The old timer is stopped before a new one replaces it, so only one notification timer
        // keeps ticking.
        _emailNotifications?.Stop();

        // An interval of zero leaves notifications off.
        if (GlobalSettings.Settings.NotifyInterval.TotalMilliseconds > 0)
        {
            _emailNotifications = new System.Timers.Timer
            {
                Interval = GlobalSettings.Settings.NotifyInterval.TotalMilliseconds
            };
            _emailNotifications.Elapsed += _emailNotifications_Elapsed;
            _emailNotifications.Start();
        }
    }

    private void _emailNotifications_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Progress is sent on every tick, before the email-specific checks.
        ProgressUtility.SendProgress();

        if (GlobalSettings.Settings.NotifyType != NotifyType.Email)
            return;

        try
        {
            // The MailAddress constructor throws FormatException on a malformed address, which
            // ends this tick without sending mail.
            new MailAddress(GlobalSettings.Settings.NotifyEmail);
        }
        catch (FormatException)
        {
            return;
        }

        var logEntries = false;
        var stringBuilder = new StringBuilder();

        foreach (var Account in ThreadSafeAccounts)
        {
            // Only entries not yet mailed and at or above the configured level are taken.
            var logs = Account.Log.Entries
                              .Where(l => !l.SentNotification
                                          && l.Weight >= GlobalSettings.Settings.NotifyLevel)
                              .ToArray();
            // Accounts with notifications off are skipped, and their entries stay unmarked.
            if (!Account.Settings.Notify || logs.Length <= 0)
                continue;

            logEntries = true;
            stringBuilder.AppendLine("<hr/>");
            stringBuilder.AppendLine("→ " + Account.Identifier);
            // The header time is the time of the first selected entry.
            stringBuilder.AppendLine($"<br/>→ {logs.First().Time:dd.MM.yyyy HH:mm:ss}");
            stringBuilder.AppendLine("<hr/>");

            var rowsBuilder = new StringBuilder();

            foreach (var entry in logs)
            {
                rowsBuilder.AppendLine("<tr>");

                rowsBuilder.AppendLine($"<td>{entry.Time:dd.MM.yyyy HH:mm:ss}</td>");
                rowsBuilder.AppendLine($"<td>{entry.Weight}</td>");
                rowsBuilder.AppendLine($"<td>{entry.Source}</td>");
                rowsBuilder.AppendLine("<td>" + entry.Entry + "</td>");

                // Exception details go into an extra cell that spans three columns.
                if (entry.Exception != null)
                    rowsBuilder.AppendLine("<td colspan=\"3\">" + entry.Exception.getExceptionDetails() + "</td>");

                rowsBuilder.AppendLine("</tr>");

                // Marking the entry keeps it out of later mails.
                entry.SentNotification = true;
            }

            stringBuilder.AppendLine(MailHelper.buildTable(rowsBuilder.ToString()));
        }

        // A mail is sent only if at least one account contributed entries.
        if (logEntries)
            MailHelper.send(
                GlobalSettings.Settings.NotifyEmail,
                Properties.Resources.NotificationMailSubject,
                MailHelper.buildOuterHTML(
                    stringBuilder.ToString(),
                    GlobalSettings.Settings.GLOBALDSKIN),
                true);
    }

    #region Methods

    public void loginAllAccounts()
    {
        foreach (var acc in ThreadSafeAccounts)
        {
            if (acc.IsLoggedIn)
                continue;

            // Each login runs on its own thread, so accounts log in in parallel and this method
            // returns without waiting.
            PerformanceHelper.createThread(() => { acc.login(false); },
                    "Login for Account: " + acc.Identifier, true)
               ?.Start();
        }
    }

    /// <summary>
    ///     logs out all accounts
    /// </summary>
    /// <param name="force">if true, performs an ungraceful shutdown</param>
    public void logoutAllAccounts(IProgress<ProgressEventArgs> progress = null, bool force = false)
    {
        // Progress is the share of accounts reached, e.g. the second of four reports 50; each
        // account is stopped before it is logged out.
        for (var index = 0; index < ThreadSafeAccounts.Length; index++)
        {
            var acc = ThreadSafeAccounts[index];
            if (!acc.IsLoggedIn)
                continue;

            if (progress != null)
                progress.Report(new ProgressEventArgs(Properties.Resources.StoppingAccounts,
                    string.Format(Properties.Resources.Stopping, acc), (index + 1) * 100 / ThreadSafeAccounts.Length));

            acc.stop(force);
            acc.logout();
        }
    }

    /// <summary>
    ///     Performs { acc.start() } for all Accounts that are not already started.
    /// </summary>
    public void startAllAccounts()
    {
        foreach (var acc in ThreadSafeAccounts)
        {
            if (acc.IsStarted)
                continue;

            // Waiting LoginWaitTime on the calling thread before each start spaces the account
            // starts apart.
            Thread.Sleep(GlobalSettings.Settings.LoginWaitTime);
            PerformanceHelper.createThread(
                    (CancellationToken token) =>
                    {
                        //Starting a new Thread for each account, so it can work parallely
                        acc.start(token);
                        // The thread stays alive until the account reports loaded or the token is
                        // cancelled.
                        while (!acc.IsLoaded && !token.IsCancellationRequested)
                            Thread.Sleep(1000);
                    }, "Login for Account: " + acc.Identifier, false, true)
                .Start();
        }
    }

    /// <summary>
    ///     Performs { acc.stop() } for all Accounts that are not already stopped.
    /// </summary>
    /// <param name="force">if true, performs an ungraceful shutdown</param>
    public void stopAllAccounts(IProgress<ProgressEventArgs> progress = null, bool force = false)
    {
        for (var index = 0; index < ThreadSafeAccounts.Length; index++)
        {
            var acc = ThreadSafeAccounts[index];
            if (!acc.IsStarted)
                continue;

            if (progress != null)
                progress.Report(new ProgressEventArgs(Properties.Resources.StoppingAccounts,
                    string.Format(Properties.Resources.Stopping, acc), (index + 1) * 100 / ThreadSafeAccounts.Length));

            acc.stop(force);
        }
    }

    public void CancelAllActions()
    {
        var rand = new Random();
        foreach (var acc in ThreadSafeAccounts)
        {
            if (acc.IsLoggedIn)
                acc.cancelCurrentAction();
            // Min and Max keep the bounds ordered even if the settings are swapped, e.g. 5000 and
            // 2000 give Next(2000, 5000); the upper bound itself is never drawn.
            Thread.Sleep(rand.Next(Min(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime),
                Max(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime)));
        }
    }

    #region Add

    /// <summary>
    ///     Adds an prepared account to the bot and starts it
    /// </summary>
    public (bool, Response) addAccount(Account acc, bool checkLogin = false, bool save = false)
    {
        // With checkLogin the login runs synchronously, the account is added only if it succeeds,
        // and the login result is returned; no Autologin start happens on this path.
        if (checkLogin)
        {
            var (succ, ret) = acc.login(false);
            if (succ)
                addAccountInternal(acc, save);
            return (succ, ret);
        }

       // Without a check the account is added at once and, if Autologin is set, started in the
       // background.
       addAccountInternal(acc, save);
       if (acc.Settings.Autologin)
           PerformanceHelper.createThread(() => { startAccount(acc); }, $"{nameof(startAccount)}-" + acc.Identifier, false)
                             .Start();
       return (true, null);
    }

    public void startAccount(Account acc)
    {
        // The lock makes concurrent calls take turns, so each waits LoginWaitTime after the
        // previous one; the start itself runs on another thread, so the lock covers only the wait.
        lock ("InitialAccountStart")
        {
            Thread.Sleep(GlobalSettings.Settings.LoginWaitTime);
            PerformanceHelper.createThread(() => { acc.start(); }, "startAccountDirectly", false)
                             .Start();
        }
    }

    public void deleteAllAccounts()
    {
        // Accounts are only removed from the list and announced, with OnRemoveAccount raised while
        // the writer lock is held; they are not stopped or logged out here.
        _lock.AcquireWriterLock(-1);
        try
        {
            foreach (var acc in ThreadSafeAccounts)
            {
                Accounts.Remove(acc);
                OnRemoveAccount?.Invoke(this, new GenericEventArgs<Account> { Value = acc });
            }

            Accounts.Clear();
        }
        finally
        {
            _lock.ReleaseWriterLock();
        }
    }

    private void addAccountInternal(Account acc, bool save)
    {
        _lock.AcquireWriterLock(-1);
        try
        {
            Accounts.Add(acc);
        }
        finally
        {
            _lock.ReleaseWriterLock();
        }

        // The events are raised after the writer lock is released, so handlers run without holding
        // it.
        OnAddAccount?.Invoke(this, new GenericEventArgs<KeyValuePair<Account, bool>>
                    { Value = new KeyValuePair<Account, bool>(acc, save) });
        InvokeAccountChangedEvent(acc, TypeOfAccountChange.DeleteAdd);

        // With save, the ini file is asked to save so the new account persists.
        if (save)
            IniFile.Instance.RequestSave();
    }

    /// <summary>
    ///     Removes the given account from the AccountList
    /// </summary>
    private void deleteAccountInternal(Account acc)
    {
        _lock.AcquireWriterLock(-1);
        try
        {
            Accounts.Remove(acc);
        }
        finally
        {
            _lock.ReleaseWriterLock();
        }
    }

    #endregion
    #region Delete

    public void deleteAccount(Account acc)
    {
        // Accounts that are not in the list are ignored.
        if (!ThreadSafeAccounts.Contains(acc))
            return;

        //Stopping task for this account
        acc.stop(false);

        //Caling logout to stop that timer aswell...
        acc.logout();

        //Removing from list
        deleteAccountInternal(acc);

        //Deleting the settings from the ini
        acc.Settings.delete();

        //Make event for removing the account... =D
        if (OnRemoveAccount != null)
        {
            OnRemoveAccount(this, new GenericEventArgs<Account> { Value = acc });
        }
        InvokeAccountChangedEvent(acc, TypeOfAccountChange.DeleteAdd);

        // Saving persists the deletion of the account's settings.
        IniFile.Instance.RequestSave();
    }
    #endregion
    #endregion

    #region Event-handling methods

    /// <summary>
    /// Public so other code can report account status changes through OnAccountStatusChanged.
    /// </summary>
    public void InvokeAccountChangedEvent(Account acc, TypeOfAccountChange typeChange)
    {
        if (OnAccountStatusChanged != null)
            OnAccountStatusChanged(this, new GenericEventArgs<Tuple<Account, TypeOfAccountChange>>
                    {Value = new Tuple<Account, TypeOfAccountChange>(acc, typeChange)});
    }

    public void InvokeSfAccountLinkErrorEvent(Account acc)
    {
        OnSfAccountLinkError?.Invoke(this, new GenericEventArgs<Account> { Value = acc });
    }

    #endregion

    public void Pause(int minutes)
    {
        // Only started accounts are paused.
        foreach (var tmpAccount in ThreadSafeAccounts)
            if (tmpAccount.IsStarted)
                tmpAccount.Pause(minutes);
    }

    public void StartCityGuardNow(int hours)
    {
        // Runs on the calling thread, one account after another: each logged-in account has its
        // current action cancelled, then city guard work for the given hours is issued, with
        // random waits before and after.
        foreach (var tmpAccount in ThreadSafeAccounts)
            if (tmpAccount.IsLoggedIn)
            {
                tmpAccount.cancelCurrentAction();
                SFTools.SleepRandom(GlobalSettings.Settings.MinWaitTime , GlobalSettings.Settings.MaxWaitTime);
                tmpAccount.Taskers.Cityguard.work(hours);
                SFTools.SleepRandom(GlobalSettings.Settings.MinWaitTime , GlobalSettings.Settings.MaxWaitTime);
            }
    }

    public Account findAccount(string identifier)
    {
        // Matches the ini block name ignoring case and returns null when nothing matches; going
        // through CurrentBot means this call may create the instance.
        return CurrentBot.ThreadSafeAccounts.FirstOrDefault(a =>
            string.Equals(a.Settings.Block, identifier, StringComparison.OrdinalIgnoreCase));
    }
}
