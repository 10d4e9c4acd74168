/*
 * Pairs a thread with an optional cancellation source; CancellationPossible is false without a
 * source and otherwise reports its token's CanBeCanceled.
 */
using System.Threading;

namespace TorleLix.Common;

public class ThreadCancellationTokenSourcePair(Thread t, CancellationTokenSource cancellationTokenSource)
{
    public ThreadCancellationTokenSourcePair(Thread t) : this(t, null) { }

    public Thread Thread { get; } = t;

    public CancellationTokenSource CancellationTokenSource { get; } = cancellationTokenSource;

    public bool CancellationPossible => CancellationTokenSource?.Token.CanBeCanceled ?? false;
}
