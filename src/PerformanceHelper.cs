using System.Threading;

namespace TorleLix.Common;

/// <summary>Creates the named worker threads of the program; the caller starts them.</summary>
public static class PerformanceHelper
{
    public static Thread createThread(Action action, string name, bool isBackground)
    {
        return new Thread(() => action()) { Name = name, IsBackground = isBackground };
    }

    /// <summary>
    /// The action gets a token that is cancelled only when <paramref name="cancellable"/> is set and
    /// the thread's token source is cancelled; otherwise it gets CancellationToken.None.
    /// </summary>
    public static Thread createThread(Action<CancellationToken> action, string name, bool isBackground, bool cancellable)
    {
        var source = cancellable ? new CancellationTokenSource() : null;
        return new Thread(() => action(source?.Token ?? CancellationToken.None)) { Name = name, IsBackground = isBackground };
    }
}
