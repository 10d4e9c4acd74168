using System.Collections.Generic;

namespace TorleLix.Common;

/// <summary>
/// One underworld unit kind: its block of the tower list and its upgrade price.
/// </summary>
public class UnderworldUnits(UnderworldUnitType type, Underworld underworld)
{
    public Underworld Underworld { get; } = underworld;

    public UnderworldUnitType UnitType { get; } = type;

    public int Level { get; private set; }

    public int UpgradeLevel { get; private set; }

    public int Count { get; private set; }

    public int AttributeBonus { get; private set; }

    /// <summary>NextLevel, Silver (gold * 100) and Souls, from "underworldupgradeprice".</summary>
    public EnumMap<CostType, int> UpgradeCosts { get; set; }

    /// <summary>Reads the unit block: upgrade level, (unused), count, attribute bonus, level.</summary>
    public void Update(List<string> data)
    {
        UpgradeLevel = int.Parse(data[0]);
        Count = int.Parse(data[2]);
        AttributeBonus = int.Parse(data[3]);
        Level = int.Parse(data[4]);
    }

    /// <summary>A price is known and the account has the souls and the gold for it.</summary>
    public bool CanBeUpgraded()
    {
        if (UpgradeCosts == null || UpgradeCosts[CostType.NextLevel] <= 0)
            return false;
        return UpgradeCosts[CostType.Souls] <= Underworld.Resources[UnderworldResourceType.Souls].Saved
               && UpgradeCosts[CostType.Silver] / 100d <= Underworld.Account.EffectiveGold;
    }

    public bool Upgrade()
    {
        var response = Underworld.Account.Send(new UnderworldUpgradeUnitCommand(UnitType));
        var name = Properties.Resources.ResourceManager.GetString("Underworld" + UnitType);
        if (response.IsError)
            Underworld.Account.Log.writeLog($"Could not upgrade {name}: {response.ErrorString}", LogWeight.Warn, LogSource.Underworld);
        else
            Underworld.Account.Log.writeLog(string.Format(Properties.Resources.FortressUpgradeUnit, name, UpgradeLevel + 1), LogWeight.Info, LogSource.Underworld);
        return !response.IsError;
    }
}
