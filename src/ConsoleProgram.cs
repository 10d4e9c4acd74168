using TorleLix.Remote;

namespace TorleLix.Common;

/// <summary>
///     The console start: every log entry is printed, the accounts of Acc.ini are loaded, and the
///     program runs until `quit` is typed (see TorleLix.Remote.ServiceImplementation).
/// </summary>
public sealed class ConsoleProgram() : BaseProgram(AppType.Console)
{
    public static void Main()
    {
        var program = new ConsoleProgram();
        Log.OnAnyNewEntry += (_, e) => Console.WriteLine($"{e.Value.Time:HH:mm:ss} [{e.Value.Name}] {e.Value.Entry}");
        try
        {
            program.Start(() =>
            {
                foreach (var account in Bot.CurrentBot.ThreadSafeAccounts)
                    Console.WriteLine("Account loaded: " + account.Identifier);
                ServiceImplementation.QuitRequested.Wait();
            });
        }
        catch (AlreadyRunningException)
        {
            Console.Error.WriteLine("TorleLix is already running in this folder.");
            Environment.Exit(1);
        }
        // Worker threads that still wait for an account (e.g. a start whose login failed) do not
        // keep the program alive after quit.
        Environment.Exit(0);
    }
}
