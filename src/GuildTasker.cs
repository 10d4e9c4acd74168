using System;
using TorleLix.Utilities;

namespace TorleLix.Common;

/// <summary>
/// Guild work of the loop: donations to the guild skill of Settings.GuildDonateSkill, the attack
/// on Settings.GuildAttackGuild and keeping the guild chat in the database; the guild portal fight
/// for TavernTasker. The timed raid start runs in AccountTimers.
/// </summary>
public class GuildTasker(Account acc) : Tasker(acc, LogSource.Guild)
{
    private DateTime _nextRun = DateTime.MinValue;

    /// <summary>Fights the guild portal once (GuildPortal.enter decides whether it may).</summary>
    public void FightGuildPortal()
    {
        var response = GuildPortal.enter(RefAccount);
        if (response?.IsError == true)
            Warn("Guild portal fight failed: " + response.ErrorString);
    }

    public void DoGuild()
    {
        var guild = RefAccount.Guild;
        if (!Settings.GuildActive || guild == null || DateTime.Now < _nextRun)
            return;
        _nextRun = DateTime.Now.AddMinutesRandom(20, 40);

        Donate(guild);

        if (!string.IsNullOrWhiteSpace(Settings.GuildAttackGuild) && guild.AttackedGuild == null)
        {
            var target = Guild.GetOtherGuild(RefAccount.Server, Settings.GuildAttackGuild);
            var result = Guild.StartGuildFight(target, RefAccount);
            if (result != StartFightResult.Ok)
                Warn($"{Properties.Resources.ErrGuildFight}: {result}");
        }

        if (GlobalSettings.Settings.StoreGuildMessages)
            DatabaseManager.SaveGuildMessages(guild);
    }

    /// <summary>
    /// Raises the chosen guild skill by one level when the server allows it and its price fits in
    /// Settings.GuildDonateGoldPercent percent of the spendable gold.
    /// </summary>
    private void Donate(Guild guild)
    {
        if (Settings.GuildDonateGoldPercent <= 0 || guild.GuildSkillPrice == null
            || !guild.GuildSkillPrice.TryGetValue(Settings.GuildDonateSkill, out var price) || price.Item2 == 0)
            return;
        if (price.Item1 > RefAccount.EffectiveGold * Settings.GuildDonateGoldPercent / 100d)
            return;
        switch (Settings.GuildDonateSkill)
        {
            case GuildBuildingType.Treasure:
                Guild.UpgradeTreasureOfGold(RefAccount);
                break;
            case GuildBuildingType.Instructor:
                Guild.UpgradeMaster(RefAccount);
                break;
            case GuildBuildingType.GuildPet:
                Guild.UpgradeGuildPet(RefAccount);
                break;
        }
    }
}
