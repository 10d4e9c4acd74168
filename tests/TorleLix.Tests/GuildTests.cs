using TorleLix.Common;
using Xunit;

namespace TorleLix.Tests;

[Collection("App")]
public class GuildTests
{
    // The example character founds "Stand-in Guild" (guild.txt): own instructor skill 8; gold 12345.67;
    // groupskillprice: treasure 1500, instructor 2000, guild pet 50000 gold.
    [Theory]
    [InlineData("GUILDDONATEGOLDPERCENT=20\nGUILDDONATESKILL=Instructor", "GroupIncreaseBuilding:1/8")]
    [InlineData("GUILDDONATEGOLDPERCENT=10\nGUILDDONATESKILL=Instructor", null)] // 2000 > 10 % of the gold
    public void GuildDonatesToTheChosenSkillWhenThePercentOfGoldPaysIt(string settings, string? expected)
    {
        using var game = new Game();
        var acc = game.Login("guild-" + settings.Length, "GUILDACTIVE=1\n" + settings);
        acc.Taskers.Guild.DoGuild();
        Assert.Equal(expected == null ? [] : [expected], game.Commands.Where(c => c.StartsWith("GroupIncrease")));
    }

    [Fact]
    public void GuildRaidStartsAtItsTimeAndTheTimerStopsAfterwards()
    {
        using var game = new Game();
        var at = DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");
        var acc = game.Login("guild-raid", $"STARTGUILDRAID=1\nSTARTGUILDRAIDDATETIME={at}");
        acc.Timers.StartAll();
        try
        {
            Assert.True(Env.WaitFor(() => game.Commands.Contains("GroupRaidDeclare:"), 5000));
            Assert.True(Env.WaitFor(() => !acc.Timers.GuildRaidTimer.Enabled, 5000)); // no raid due any more
            Assert.Single(game.Commands, "GroupRaidDeclare:");
        }
        finally
        {
            acc.Timers.StopAll();
        }
    }

    [Fact]
    public void WhisperWithANameButNoTextSendsNothing()
    {
        using var game = new Game();
        var acc = game.Login("guild-whisper");
        acc.Guild!.send(acc, "@Buddy");
        acc.Guild.send(acc, "/w Buddy");
        acc.Guild.send(acc, "@Buddy hi");
        Assert.Equal(["AccountLogin:Hero/secret", "PlayerWhisper:Buddy/hi"], game.Commands);
    }

    [Fact]
    public void GuildPortalFightIsAgainstTheMonsterOfTheProgress()
    {
        // groupsave 7: portal progress 3 (the third monster) in the high 16 bits, instructor 15 in the low bits
        var groupsave = File.ReadAllText(Path.Combine(Env.Repo, "stubs", "data", "game", "groupsave.txt"))
                            .Replace("5=10/20/15/", $"5=10/20/{(3 << 16) + 15}/");
        using var game = new Game(("groupsave.txt", groupsave));
        var acc = game.Login("guild-portal");
        var portal = acc.Send(new GuildPortalBattleCommand()).getResponse<GuildPortalResponse>()!;
        Assert.Equal(3, portal.OldLevel);
        Assert.Same(GuildPortal.Monster[2], portal.Rounds[0].Foe);
    }

    [Fact]
    public void GuildMessageMadeFromItsFieldsCanBeHashed()
    {
        var message = new GuildMessage("Bob", "hi", "Stand-in Guild", "01.01.2025", "12:00");
        Assert.Contains(message, new HashSet<GuildMessage> { message });
    }
}
