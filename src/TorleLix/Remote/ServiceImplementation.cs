using TorleLix.Common;

namespace TorleLix.Remote;

/// <summary>
///     The typed-command service of the console program: a background thread reads one command a
///     line from the console and calls the Bot's public calls for all accounts.
///     login, start, stop, logout, pause &lt;minutes&gt;, cityguard &lt;hours&gt;, cancel, quit.
/// </summary>
public static class ServiceImplementation
{
    private static Thread? _reader;

    /// <summary>Set by `quit`, after the accounts are stopped and logged out.</summary>
    public static ManualResetEventSlim QuitRequested { get; } = new();

    public static void Start()
    {
        _reader = new Thread(ReadCommands) { Name = "Console commands", IsBackground = true };
        _reader.Start();
    }

    public static void Stop()
    {
        QuitRequested.Set();
    }

    private static void ReadCommands()
    {
        string? line;
        while (!QuitRequested.IsSet && (line = Console.ReadLine()) != null)
        {
            try
            {
                Execute(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Log.GeneralLog.Error($"Command '{line}' failed: {e.Message}", LogSource.Core, e);
            }
        }
    }

    private static void Execute(string[] words)
    {
        if (words.Length == 0)
            return;
        var bot = Bot.CurrentBot;
        switch (words[0].ToLowerInvariant())
        {
            case "login": bot.loginAllAccounts(); break;
            case "start": bot.startAllAccounts(); break;
            case "stop": bot.stopAllAccounts(); break;
            case "logout": bot.logoutAllAccounts(); break;
            case "pause" when words.Length > 1 && int.TryParse(words[1], out var minutes): bot.Pause(minutes); break;
            case "cityguard" when words.Length > 1 && int.TryParse(words[1], out var hours): bot.StartCityGuardNow(hours); break;
            case "cancel": bot.CancelAllActions(); break;
            case "quit":
                bot.logoutAllAccounts(force: true);
                QuitRequested.Set();
                break;
            default:
                Console.WriteLine("Commands: login, start, stop, logout, pause <minutes>, cityguard <hours>, cancel, quit");
                break;
        }
    }
}
