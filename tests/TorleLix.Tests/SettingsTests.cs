using TorleLix.Common;
using Xunit;

namespace TorleLix.Tests;

/// <summary>
/// Tests share Bot.CurrentBot and IniFile.Instance, so this collection keeps them from running in
/// parallel.
/// </summary>
[Collection("App")]
public class SettingsTests
{
    [Fact]
    public void AccountSettingsLoadFromAccIniAndWriteBack()
    {
        var s = new Settings("settings-load");
        Assert.True(s.Tavern);
        Assert.Equal(TavernMode.Gold, s.TavernMode);
        Assert.Equal(new TimeSpan(8, 30, 0), s.TavernQuestStart);
        Assert.Equal([PreferMode.RedQuests, PreferMode.Normal], s.PreferPriority.Select(p => p.PrefMode));
        Assert.Equal(FortressItemType.Wood | FortressItemType.Stone, s.GatherFortressItems);
        Assert.Equal(125, s.MinGold);
        Assert.Equal(ArenaMode.Disabled, s.ArenaMode); // missing key: the default

        s.TavernMode = TavernMode.Time;
        s.Dungeon = true;
        IniFile.Instance.Close(); // writes now
        var reread = new IniFile(false);
        reread.Load(IniFile.Instance.FileName);
        // Section and key lookups ignore case. Enums are saved by name, flags as "1" and times as
        // hh:mm:ss.
        Assert.Equal("Time", reread.GetSection("settings-load")!.GetKey("TAVERNMODE")!.Value);
        Assert.Equal("1", reread.GetSection("SETTINGS-LOAD")!.GetKey("dungeon")!.Value);
        Assert.Equal("08:30:00", reread.GetSection("settings-load")!.GetKey("TAVERNQUESTSTART")!.Value);
        // the file as it was before the save stays in backups/
        Assert.Contains(Directory.GetFiles(Path.Combine(Env.Dir, "backups"), "Acc.ini.*.bak"),
            b => File.ReadAllText(b).Contains("TAVERNMODE=Gold"));
    }

    [Fact]
    public void UnreadableValueGivesTheDefault()
    {
        // Each value is unreadable (unknown enum name, non-number, "yes" for a flag) and falls
        // back to its default.
        var s = Env.NewAccount("settings-bad", "ADDRESS=127.0.0.1:1\nTAVERNMODE=Fastest\nMINGOLD=lots\nTAVERN=yes").Settings;
        Assert.Equal(TavernMode.XP, s.TavernMode);
        Assert.Equal(0, s.MinGold);
        Assert.False(s.Tavern);
    }

    [Fact]
    public void RestoreBackupTakesTheNewestValidBackup()
    {
        // A private directory keeps this test away from the shared Acc.ini.
        var dir = Directory.CreateTempSubdirectory("ini").FullName;
        var file = Path.Combine(dir, "Acc.ini");
        File.WriteAllText(file, "; comment\n[a]\nX=1\n");
        var ini = new IniFile(true);
        ini.Load(file);
        ini.SetValue("a", "X", "2");
        ini.Close(); // backup holds X=1
        // Keeps the two backups' times apart so the newer one can be told from the older.
        Thread.Sleep(5);
        ini.SetValue("a", "X", "3");
        ini.Close(); // backup holds X=2
        Assert.DoesNotContain("comment", File.ReadAllText(file));

        // The newest backup (X=2) is rejected, so the older X=1 one is restored.
        Assert.True(ini.RestoreBackup(file, b => !File.ReadAllText(b).Contains("X=2")));
        var restored = new IniFile(false);
        restored.Load(file);
        Assert.Equal("1", restored.GetSection("a")!.GetKey("x")!.Value);
        // When no backup passes the check, nothing is restored.
        Assert.False(ini.RestoreBackup(file, _ => false));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SsoSectionsBecomeSfAccountsAndBrokenOnesAreSkipped()
    {
        var blocks = Bot.CurrentBot.SfAccounts.Select(a => a.Settings.Block.ToLowerInvariant()).ToList();
        Assert.Equal(["sso:sso-ok"], blocks);
        Assert.Equal("player@example.com", Bot.CurrentBot.SfAccounts[0].Credentials.Username);
        // SSO blocks and the special blocks are no game accounts
        Assert.DoesNotContain(Bot.CurrentBot.ThreadSafeAccounts, a => a.Identifier.StartsWith("SSO:") || IniFile.isSpecialBlock(a.Identifier));
        Assert.Contains(Bot.CurrentBot.ThreadSafeAccounts, a => a.Identifier == "settings-load");
    }

    [Fact]
    public void ReloadDropsTheAccountWhoseBlockIsGoneAndSaysSo()
    {
        // Snapshot of the accounts, so the ones load() adds can be deleted afterwards.
        var before = Bot.CurrentBot.ThreadSafeAccounts;
        var acc = Env.NewAccount("settings-gone", "ADDRESS=127.0.0.1:3");
        Bot.CurrentBot.addAccount(acc);
        Account? removed = null;
        EventHandler<GenericEventArgs<Account>> onRemove = (_, e) => removed = e.Value;
        Bot.CurrentBot.OnRemoveAccount += onRemove;
        IniFile.Instance.RemoveSection("settings-gone");
        Bot.CurrentBot.load();
        // Unhooked before the cleanup, so deleteAccount cannot overwrite removed.
        Bot.CurrentBot.OnRemoveAccount -= onRemove;
        Assert.Same(acc, removed);
        Assert.DoesNotContain(Bot.CurrentBot.ThreadSafeAccounts, a => a.Identifier == "settings-gone");
        // blocks of other tests that the load added as accounts go again
        foreach (var a in Bot.CurrentBot.ThreadSafeAccounts.Except(before))
            Bot.CurrentBot.deleteAccount(a);
    }
}
