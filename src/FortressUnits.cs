/*
 * Tracks one unit type's state in a fortress and sends its training and upgrade requests. Level,
 * counts, timings and cost maps are settable fields filled from outside. The Can checks test those
 * costs against the fortress's resources. Train and Upgrade each send one command through the
 * account and log the outcome. Extension methods map unit types to localized names and training
 * buildings.
 */
using System;
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// The element name embeds the unit type, for example FortressUnits&lt;Archer&gt;, and the element
/// logs through the fortress's account.
/// </summary>
public sealed class FortressUnits(Fortress fortress, FortressUnitType type)
    : GameElement($"{nameof(FortressUnits)}<{type}>", fortress.Account)
{
    public readonly Fortress Fortress = fortress;
    public readonly FortressUnitType UnitType = type;

    public int Level { get; set; }
    public int Count { get; set; }
    public int MaxCount { get; set; }
    public int InTraining { get; set; }

    public DateTime TrainingBegan { get; set; }
    public DateTime TrainingFinish { get; set; }

    public EnumMap<CostType, int> TrainingCosts;
    public EnumMap<CostType, int> UpgradeCosts;

    /// <summary>
    /// Free slots are capacity minus units owned and queued: MaxCount 10, Count 6, InTraining 2
    /// gives 2. The result is not clamped at zero.
    /// </summary>
    public int AvailableTrainingSlots() => MaxCount - Count - InTraining;

    public bool CanBeTrained(int count = -1)
    {
        // -1 means train as many units as there are free slots, and affordability is checked for
        // that count.
        if (count == -1)
        {
            count = AvailableTrainingSlots();
        }

        return Fortress.CanAffordResources(TrainingCosts, count, false);
    }

    public bool CanBeUpgraded()
    {
        if (!Fortress.CanAffordResources(UpgradeCosts, 1, false))
        {
            return false;
        }

        int[] maxLevels = [0, 28, 30, 35, 40, 45, 50, 55, 62, 70, 77, 85, 95, 105, 115, 125, 130, 135, 140, 145, 150];

        // The forge level indexes the cap table, clamped to its bounds. Forge 3 gives 35, forge 25
        // clamps to index 20 and gives 150, and forge 0 gives 0, so no upgrade passes.
        var forgeLevel = Math.Clamp(Fortress.Buildings[FortressBuildingType.Forge].Level, 0, maxLevels.Length - 1);

        var maxLevelForCurrentForge = maxLevels[forgeLevel];

        return Fortress.Units[UnitType].Level < maxLevelForCurrentForge;
    }

    public bool Train(int count = 1)
    {
        var unitName = UnitType.ToLocalizedString();
        InfoFmt(Resources.FortressTrainingUnits, unitName);
        var cmd = new FortressBuildUnitStartCommand(UnitType, count);

        var response = Account.Send(cmd);
        if (response.IsError)
        {
            Warn($"Could not train {unitName}: {response.ErrorString}");
        }

        // Success comes only from the server response; Count, InTraining and Level are not changed
        // here.
        return !response.IsError;
    }

    public bool Upgrade()
    {
        var unitName = UnitType.ToLocalizedString();
        InfoFmt(Resources.FortressUpgradeUnit, unitName, Level);
        var cmd = new FortressUpgradeUnitCommand(UnitType);

        var response = Account.Send(cmd);
        if (response.IsError)
        {
            Warn($"Could not upgrade {unitName}: {response.ErrorString}");
        }

        return !response.IsError;
    }
}

public static class FortressUnitTypeExtension
{
    public static string ToLocalizedString(this FortressUnitType unit)
    {
        // A unit type missing from this switch makes it throw SwitchExpressionException.
        return unit switch
        {
            FortressUnitType.Soldier => Resources.FortressSoldier,
            FortressUnitType.Magicians => Resources.FortressMagicians,
            FortressUnitType.Archer => Resources.FortressArcher
        };
    }

    public static FortressBuildingType TrainingsBuilding(this FortressUnitType unitType) => unitType switch
    {
        FortressUnitType.Archer => FortressBuildingType.Guild,
        FortressUnitType.Magicians => FortressBuildingType.MagicTower,
        FortressUnitType.Soldier => FortressBuildingType.Barracks
    };
}
