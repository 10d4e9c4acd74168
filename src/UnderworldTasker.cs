using System;
using System.Linq;

namespace TorleLix.Common;

/// <summary>
/// Underworld work of the loop: finish the running upgrade, the next building by the building
/// order, unit upgrades and luring the players of Settings.UnderworldAttackPlayers. Gathering
/// runs in AccountTimers.
/// </summary>
public class UnderworldTasker(Account acc) : Tasker(acc, LogSource.Underworld)
{
    private DateTime _nextRun = DateTime.MinValue;

    private Underworld Underworld => RefAccount.Underworld;

    /// <summary>Night time, or the underworld is not open.</summary>
    public bool isNowNoUnderworldTime()
    {
        return GlobalSettings.Settings.IsCurrentlySleepNightTime || !Underworld.IsEnabled;
    }

    public void DoUnderworld()
    {
        if (!Settings.UnderworldActive || DateTime.Now < _nextRun || isNowNoUnderworldTime())
            return;
        _nextRun = DateTime.Now.AddMinutesRandom(10, 20);

        if (Underworld.IsUpgradeFinishable())
            Underworld.Buildings[Underworld.BuildingUpgrade].finishBuild();
        else if (Settings.UnderworldUpgradeBuildings && Underworld.BuildingUpgrade == UnderworldBuildingType.None)
            Underworld.GetNextBuilding()?.Upgrade();

        if (Settings.UnderworldUpgradeUnits)
        {
            foreach (var unit in Underworld.Units.Values.Where(u => u.UpgradePossible()))
                unit.Upgrade();
        }

        var lures = Underworld.MaxLures - Underworld.LuredToday;
        foreach (var name in (Settings.UnderworldAttackPlayers ?? []).Where(n => !string.IsNullOrWhiteSpace(n)).Take(Math.Max(lures, 0)))
            Underworld.Attack(name);
    }
}
