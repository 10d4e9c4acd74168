using TorleLix.Common;
using Xunit;

namespace TorleLix.Tests;

[Collection("App")]
public class WorkLoopTests
{
    [Fact]
    public void StartRunsTheLoopAndStopEndsIt()
    {
        using var game = new Game();
        // NewAccount instead of game.Login, so the login happens inside start().
        var acc = Env.NewAccount("loop-start", $"ADDRESS=127.0.0.1:{game.Port}\nUSERNAME=Hero\nPASSWORD=secret");
        acc.start(); // logs in first
        Assert.True(acc.IsStarted);
        Assert.True(Env.WaitFor(() => game.Commands.Contains("Poll:")));
        Assert.Equal("AccountLogin:Hero/secret", game.Commands[0]);
        acc.stop(false);
        Assert.False(acc.IsStarted);
        // Once stopped, the loop must send nothing more.
        var sent = game.Commands.Count;
        Thread.Sleep(100);
        Assert.Equal(sent, game.Commands.Count);
    }

    [Fact]
    public void PausedAccountSendsNothingUntilStopped()
    {
        using var game = new Game();
        var acc = game.Login("loop-pause");
        acc.Pause(1);
        Assert.True(acc.IsPaused);
        acc.start();
        Assert.True(acc.IsStarted);
        Thread.Sleep(300);
        // Only the login from game.Login was sent, so the paused loop stayed silent.
        Assert.Equal(["AccountLogin:Hero/secret"], game.Commands);
        var t = DateTime.UtcNow;
        acc.stop(false); // the pause's wait ends at once
        // Five seconds bounds the wait, well below a pause.
        Assert.True(DateTime.UtcNow - t < TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void CancelCancelsTheRunningQuest()
    {
        using var game = new Game();
        var acc = game.Login("loop-cancel");
        acc.cancelCurrentAction(); // nothing running: nothing sent
        Assert.DoesNotContain(game.Commands, c => c.StartsWith("CancelAction"));
        acc.Send(new StartQuestCommand(1));
        Assert.Equal(ActionType.Quest, acc.CurrentAction);
        acc.cancelCurrentAction();
        Assert.Equal("CancelAction:2", game.Commands.Last());
        Assert.Equal(ActionType.None, acc.CurrentAction);
    }
}
