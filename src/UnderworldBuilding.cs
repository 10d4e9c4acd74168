using System;

namespace TorleLix.Common;

/// <summary>
/// One underworld building: level from the tower list, upgrade prices from "underworldprice".
/// </summary>
public class UnderworldBuilding(UnderworldBuildingType type, Underworld underworld)
{
    public Underworld Underworld { get; } = underworld;

    public UnderworldBuildingType BuildingType { get; } = type;

    public int Level { get; set; }

    /// <summary>Time (seconds), Silver (gold * 100) and Souls of the next level.</summary>
    public EnumMap<CostType, long> UpgradeCosts { get; set; }

    /// <summary>The resource this building produces, in the older flag form (None for other buildings).</summary>
    public UnderworldItemType ItemType => BuildingType.ProducedResource() switch
    {
        UnderworldResourceType.Souls => UnderworldItemType.Souls,
        UnderworldResourceType.Gold => UnderworldItemType.Gold,
        UnderworldResourceType.ALU => UnderworldItemType.ALU,
        _ => UnderworldItemType.None
    };

    /// <summary>
    /// True when no building is under construction, a price for the next level is known, the
    /// account can pay it and (apart from the heart itself) the level stays below the heart's.
    /// </summary>
    public bool IsUpgradable()
    {
        if (UpgradeCosts == null || Underworld.BuildingUpgrade != UnderworldBuildingType.None)
            return false;
        if (UpgradeCosts[CostType.Silver] <= 0 && UpgradeCosts[CostType.Souls] <= 0)
            return false;
        if (BuildingType != UnderworldBuildingType.HeartOfDarkness
            && Level >= Underworld.Buildings[UnderworldBuildingType.HeartOfDarkness].Level)
            return false;
        return UpgradeCosts[CostType.Silver] / 100d <= Underworld.Account.EffectiveGold
               && UpgradeCosts[CostType.Souls] <= Underworld.Resources[UnderworldResourceType.Souls].Saved;
    }

    /// <summary>Starts the upgrade of this building; true when the server reports no error.</summary>
    public bool Upgrade()
    {
        Underworld.Account.Log.writeLog(string.Format(Properties.Resources.UnderworldBuildingUpgrade, GetBuildingName(BuildingType), Level + 1),
            LogWeight.Info, LogSource.Underworld);
        var response = Underworld.Account.Send(new UnderworldBuildStartCommand(BuildingType));
        if (response.IsError)
            Underworld.Account.Log.writeLog($"Could not upgrade {GetBuildingName(BuildingType)}: {response.ErrorString}", LogWeight.Warn, LogSource.Underworld);
        return !response.IsError;
    }

    /// <summary>Tells the server that the running upgrade of this building is over.</summary>
    public bool finishBuild()
    {
        return !Underworld.Account.Send(new UnderworldBuildFinishedCommand(BuildingType)).IsError;
    }

    public static string GetBuildingName(UnderworldBuildingType type)
    {
        return Properties.Resources.ResourceManager.GetString("UnderworldBuilding" + type) ?? type.ToString();
    }
}
