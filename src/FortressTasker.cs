using System;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// Fortress work of the loop: finish constructions, the gem search, unit upgrades and training,
/// and attacks (with the combat-log counterattack as reroll). Gathering runs in AccountTimers.
/// </summary>
public class FortressTasker(Account acc) : Tasker(acc, LogSource.Fortress)
{
    private DateTime _nextRun = DateTime.MinValue;

    private Fortress Fortress => RefAccount.Fortress;

    /// <summary>Night time, or no fortress built yet.</summary>
    public bool isNowNoFortressTime()
    {
        return GlobalSettings.Settings.IsCurrentlySleepNightTime || Fortress.Buildings[FortressBuildingType.Fortress].Level <= 0;
    }

    public void DoFortress()
    {
        if (!Settings.FortressActive || DateTime.Now < _nextRun || isNowNoFortressTime())
            return;
        _nextRun = DateTime.Now.AddMinutesRandom(10, 20);

        if (Fortress.ExpandFinishedAlready)
            Fortress.Buildings[Fortress.ExpandBuilding].finishBuild(false);

        var mine = Fortress.GemMine;
        if (Settings.FortressGemSearch && mine.Level > 0)
        {
            if (Fortress.GemSearchFinishedAlready)
                mine.finishSearch(false);
            else if (!mine.IsSearching)
                mine.StartSearch();
        }

        foreach (var unit in Fortress.Units.Values)
        {
            if (Fortress.Buildings[unit.UnitType.TrainingsBuilding()].Level <= 0)
                continue;
            if (Settings.FortressUpgradeUnits && unit.CanBeUpgraded())
                unit.Upgrade();
            var slots = unit.AvailableTrainingSlots();
            if (Settings.FortressTrainUnits && slots > 0 && unit.CanBeTrained(slots))
                unit.Train(slots);
        }

        if (Settings.FortressAttack)
            Attack();
    }

    /// <summary>
    /// Attacks with every soldier once the free attack is due. With
    /// Settings.FortressAttackUseCombatlogForReroll the enemy is first replaced by the first player
    /// from the combat log that can be counterattacked.
    /// </summary>
    private void Attack()
    {
        var soldiers = Fortress.Units[FortressUnitType.Soldier].Count;
        if (soldiers <= 0 || DateTime.Now < Fortress.NextFreeAttack)
            return;
        var counter = RefAccount.Mailbox.GetPossibleCounterattacks().FirstOrDefault();
        if (counter != null)
        {
            var reroll = RefAccount.Send(new FortressSetCAEnemyCommand(counter.Index));
            if (reroll.IsError)
                Warn("Could not take the counterattack enemy: " + reroll.ErrorString);
        }
        var response = RefAccount.Send(new FortressAttackCommand(soldiers));
        if (response.IsError)
        {
            Warn("Fortress attack failed: " + response.ErrorString);
            return;
        }
        var won = response.FightResponse?.Reward?.Won;
        InfoFmt(Resources.FortressAttackDone, soldiers, won == null ? "" : won.Value ? Resources.gewonnen : Resources.verloren);
    }
}
