/*
 * Sets up the process when the program object is built. It applies pending updates, fixes the
 * working directory, fills in a hardware id, starts background update checks and cache loading,
 * and starts the remote service, reporting progress through OnUpdateStatus. Start then claims a
 * lock file so only one instance runs from the directory, runs the given method in a loop that
 * restarts it after crashes, and then releases the lock and stops services. ForceClose and
 * ShutdownPC share the same cleanup before ending the process. InvokeEvent delivers events one
 * subscriber at a time, moving each call onto a control's thread or through the Invoker.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using TorleLix.Properties;

namespace TorleLix.Common;

[Serializable]
public abstract class BaseClass
{
    protected readonly string ClassName;
    protected BaseClass(string className)
    {
        ClassName = className;
    }
}
/// <summary>
/// It contains TorleLix version info and central routines too.
/// It contains routines to measure the runtime duration of the bot.
/// </summary>
public abstract class BaseProgram
{
    public const string FullVersion = "6.19.0.0";
    public static readonly int PatchVersion = int.Parse(FullVersion.Split('.')[1]);
    private const string LOCK_FILE_NAME = ".bot.lock";
    /// <summary>
    /// Holds the open lock file from Start until PrepareClose; keeping it open is what blocks a
    /// second start.
    /// </summary>
    private StreamWriter? _lock;
    // default can be overridden, if the program type requires (GUI)
    public Action<Action> Invoker { get; set; } = static a => a();
    public BaseProgram(AppType type)
    {
        try
        {
            // Update errors are only logged, so startup continues.
            TorleLix.Updater.TorleLixUpdater.HandleUpdateOnStart();
        }
        catch (Exception e)
        {
            Log.GeneralLog.writeLog("Update Error: " + e, LogWeight.UnderTrace, LogSource.Core);
        }

        UpdateStatus(Resources.StartupBase, Resources.StartupBaseStart, 5);

        AppRoot = AppContext.BaseDirectory;
        // Lifts the per-host connection cap so many requests can run at once.
        ServicePointManager.DefaultConnectionLimit = int.MaxValue;

        // Set before the background tasks start, since InvokeEvent reads Instance for its Invoker.
        Instance = this;
        StartTime = DateTime.Now;
        Type = type;

        // Relative paths used later, such as resources and the lock file, resolve against the
        // application directory.
        Directory.SetCurrentDirectory(AppRoot);
        try
        {
            UpdateStatus(Resources.StartupBase, Resources.StartupExtract, 10);
            Log.GeneralLog.writeLog("Extract important files/directorys..", LogWeight.UnderTrace, LogSource.Core);

            if (!Directory.Exists("resources"))
                Directory.CreateDirectory("resources");

            var hwid = GlobalSettings.Settings.HWID;
            // A missing id, or one longer than 37 characters, is replaced by a freshly computed
            // one.
            if (string.IsNullOrEmpty(hwid) || hwid.Length > 37)
            {
                GlobalSettings.Settings.HWID = HWID.getHWID();
            }

            UpdateStatus(Resources.StartupBase, Resources.StartupLog, 13, true);
            Log.GeneralLog.writeLog("Startup BaseProgram.. ", LogWeight.UnderTrace, LogSource.Core);

            // Checks for updates at once and then hourly while CheckHourlyUpdates stays on. The
            // setting is read after each check, so turning it off stops the loop after at most one
            // more hourly check.
            Task.Run(async () =>
            {
                await UpdateCheck();
                while (GlobalSettings.Settings.CheckHourlyUpdates)
                {
                    await Task.Delay(TimeSpan.FromHours(1));
                    await UpdateCheck();
                }
                async Task UpdateCheck() => await TorleLix.Updater.TorleLixUpdater.Instance.UpdateStatus(type == AppType.WinForm);
            });

            // These tasks only touch the values so they load in the background; the results are
            // discarded.
            Task.Run(() =>
            {
                _ = GameServerInformationProvider.ServerInformation;
            });

            Task.Run(() =>
            {
                _ = TorleLix.Dungeons.PetDungeon.MonsterGlobalInfos.Value;
            });

            Task.Run(() =>
            {
                _ = DungeonCollection.DungeonGlobalInfos.Value;
            });

            Task.Run(() =>
            {
                _ = GuildPortal.Monster;
            });

            UpdateStatus(Resources.StartupBase, Resources.StartupRemote, 30);
            Log.GeneralLog.writeLog("Start ServiceImplementation..", LogWeight.UnderTrace, LogSource.Core);
            TorleLix.Remote.ServiceImplementation.Start();
        }
        catch (Exception e)
        {
            // Any startup failure is sent as an error entry, and construction still finishes.
            LogEntry entry = new(LogSource.Core, LogWeight.Error, "startup error", "startup error",
                e);
            entry.send("BaseProgram");
        }

        UpdateStatus(Resources.StartupBase, Resources.StartupDone, 40);
        Log.GeneralLog.writeLog("Startup BaseProgram Done. ", LogWeight.UnderTrace, LogSource.Core);
    }

    #region Properties

    public static bool RestartAfterClose { get; set; }
    public static DateTime StartTime { get; private set; }
    public static AppType Type { get; private set; }
    public static BaseProgram? Instance { get; private set; }
    private static Lock ShutdownLock { get; } = new();
    public static string? AppRoot { get; set; }
    public static bool IsMainThread { get => MainThreadId == Environment.CurrentManagedThreadId; }
    /// <summary>
    /// Captured by the thread that first initializes the class's statics; IsMainThread compares
    /// against it.
    /// </summary>
    private static readonly int MainThreadId = Environment.CurrentManagedThreadId;
    public static string VersionIdentifier => $"TorleLix (Zalvavan v6.{PatchVersion})";

    #endregion

    #region Methods

    public virtual void ShowMessage(string message, string title, bool error)
    {
        // The base version writes only the message to the console; the title and error flag are
        // ignored.
        Console.WriteLine(message);
    }

    public void Start(Action methodToRun)
    {
        UpdateStatus(Resources.StartupBase, Resources.StartupApplication, 42);
        try
        {
            // FileShare.None makes the open fail while another process holds the file, and that
            // failure becomes AlreadyRunningException.
            _lock = new StreamWriter(new FileStream(LOCK_FILE_NAME, FileMode.Create, FileAccess.Write, FileShare.None));
        }
        catch (Exception)
        {
            throw new AlreadyRunningException();
        }

        try
        {
            // Start times of every run, used to limit restarts to recent crashes.
            List<DateTime> crashes = [];
            UpdateStatus(Resources.StartupBase, Resources.StartupDatabase, 43);
            do
            {

                // Reset each run, so a run that returns normally ends the loop unless
                // RestartAfterClose is set again during it.
                RestartAfterClose = false;

                try
                {
                    crashes.Add(DateTime.Now);
                    TorleLix.Utilities.DatabaseManager.GetRuntimeInfo("INIT");
                    methodToRun();

                }
                catch (Exception e)
                {
                    Log.GeneralLog.writeLog(e.Message, LogWeight.Warn, LogSource.Core, e);
                    // Counts runs started in the last ten minutes, this one included. A crash
                    // restarts while that count is at most three, so a fourth crash within ten
                    // minutes closes the log and rethrows.
                    if (crashes.Count(t => DateTime.Now.Subtract(t).TotalMinutes < 10) <= 3)
                    {
                        RestartAfterClose = true;
                    }
                    else
                    {
                        Log.Close();
                        throw;
                    }

                }
            } while (RestartAfterClose);
        }
        finally
        {
            // Runs on normal exit and on rethrow, so the lock file is released even when the
            // exception propagates. The saves below run only after a normal exit.
            PrepareClose();
        }

        Guild.save();
        
        IniFile.Instance.Close();
        Log.Close();
    }

    #region Events

    public delegate void StatusUpdateHandler(ProgressEventArgs e);
    public static event StatusUpdateHandler? OnUpdateStatus;
    #endregion

    #endregion

    #region Invoke

    public static void InvokeEvent(PropertyChangedEventHandler? handler, object sender,
                       PropertyChangedEventArgs value)
    {
        if (handler is not null)
            InvokeEventInternal<PropertyChangedEventArgs>(handler, sender, value);
    }
    public static void InvokeEvent(EventHandler? handler, object sender, EventArgs value)
    {
        if (handler is not null)
            InvokeEventInternal<EventArgs>(handler, sender, value);
    }
    public static void InvokeEvent<T>(EventHandler<T>? handler, object? sender, T? value)
    {
        if (handler is not null)
            InvokeEventInternal<T>(handler, sender, value);
    }
    private static void InvokeEventInternal<T>(Delegate? handler, object? sender, T? value)
    {
        if (handler is null)
            return;
        // Each subscriber is called on its own, so a subscriber that is a control is marshalled.
        foreach (Delegate sub in handler.GetInvocationList())
        {
            // Rebinds each subscriber's method, with its own target, to one Action shape so every
            // handler type can be called the same way. The method must take an object and a T.
            var del = (Action<object?, T?>)sub.Method.CreateDelegate(typeof(Action<object?, T?>), sub.Target);
            ISynchronizeInvoke? sync = sub.Target as ISynchronizeInvoke;
            // A control target on another thread is called synchronously on its own thread, and
            // exceptions from that call are swallowed.
            if (sync is not null && sync.InvokeRequired)
            {
                try
                {
                    sync.Invoke(del, [sender, value]);
                }
                catch (Exception) { }
            }
            else if (sync is null && Instance?.Invoker is not null)
            {
                Instance.Invoker(() => del(sender, value));
            }
            else
            {
                // Direct calls also swallow exceptions, so the loop still reaches the remaining
                // subscribers.
                try
                {
                    del(sender, value);
                }
                catch (Exception) { }
            }
        }
    }
    #endregion

    #region "Statics"

    /// <summary>
    /// Gets the complete version of the current executable.
    /// </summary>
    public static string GetFileVersion()
    {
        return FullVersion;
    }

    public virtual void ProcessMessageLoop()
    {
        // does nothing :(
    }

    #endregion

    #region Statemanagement

    public static void UpdateStatus(string status, string substatus, double progress,
                                    bool couldTakeAWhile = false)
    {
        // Builds the event args only when someone is subscribed; the null-conditional call covers
        // the list emptying in between.
        if (OnUpdateStatus != null)
        {
            ProgressEventArgs e = new(status, substatus, progress, couldTakeAWhile);
            OnUpdateStatus?.Invoke(e);
        }
    }
    #endregion
    private void PrepareClose()
    {
        if (_lock is not null)
        {
            // Closing the stream releases the exclusive hold that blocks another start, and the
            // file itself is then removed.
            _lock.Close();
            File.Delete(LOCK_FILE_NAME);
        }

        IniFile.Instance.RequestSave();
        TorleLix.Remote.ServiceImplementation.Stop();
    }
    public void ForceClose(int code)
    {
        PrepareClose();
        // The lock makes concurrent shutdown calls wait. Environment.Exit does not return, so the
        // first caller ends the process.
        using (ShutdownLock.EnterScope())
        {
            Environment.Exit(code);
        }
    }
    public void ShutdownPC()
    {
        // Picks the system shutdown command: an immediate shutdown on Windows, sudo shutdown now
        // elsewhere.
        ProcessStartInfo shutdown = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? new("shutdown", "/s /t 0")
            : new("sudo", "shutdown now");
        // Runs the command directly, without a shell or a console window.
        shutdown.CreateNoWindow = true;
        shutdown.UseShellExecute = false;
        Log.GeneralLog.writeLog(shutdown.FileName + " " + shutdown.Arguments, LogWeight.Debug, LogSource.Core);
        PrepareClose();
        using (ShutdownLock.EnterScope())
        {
            Process.Start(shutdown);
            Environment.Exit(0);
        }
    }
}
/// <summary>
/// Carries one progress report; its values are set only through the constructor.
/// </summary>
public class ProgressEventArgs(string status, string substatus, double progress,
                               bool couldTakeAWhile = false) : EventArgs
{
    public string Status { get; private set; } = status;
    public string SubStatus { get; private set; } = substatus;
    public double Progress { get; private set; } = progress;
    public bool CouldTakeAWhile { get; private set; } = couldTakeAWhile;
}
