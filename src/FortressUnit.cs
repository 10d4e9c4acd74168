/*
 * Holds one fortress unit type's counts, level and cost tables, and checks whether training or
 * upgrading is affordable from the fortress's saved wood and stone. It sends train or upgrade
 * commands and logs them. Cost tables start at int.MaxValue, so both checks report false until
 * real costs are assigned.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using TorleLix.Properties;

namespace TorleLix.Common;

public class FortressUnit
{
    #region Fields (3)

    /// <summary>
    /// Highest unit level allowed per forge level, indexed by that level; forge levels past the end
    /// use the last entry, 150.
    /// </summary>
    private static readonly int[] FortressForgeUnitLevel = { 0, 28, 30, 35, 40, 45, 50, 55, 62, 70, 77, 85, 95, 105, 115, 125, 130, 135, 140, 145, 150 };
        private readonly ResourceManager rm;

    #endregion Fields

    #region Constructors (1)

    public FortressUnit(FortressUnitType type, Fortress fort)
    {
        rm = Resources.ResourceManager;
        Fortress = fort;
        UnitType = type;
        TrainingCosts = new Dictionary<CostType, int> { { CostType.Time, int.MaxValue }, { CostType.Wood, int.MaxValue }, { CostType.Stone, int.MaxValue }, { CostType.Silver, int.MaxValue } };
        // NextLevel starts at -1, and wood and stone start at int.MaxValue, until a price response
        // replaces the table.
        UpgradeCosts = new Dictionary<CostType, int> { { CostType.NextLevel, -1 }, { CostType.Wood, int.MaxValue }, { CostType.Stone, int.MaxValue } };
    }

    #endregion Constructors

    #region Properties (7)

    public Fortress Fortress { get; set; }

    public int Level { get; set; }

    public int Count { get; set; }

    public int MaxCount { get; set; }

    /// <summary>
    /// How many can still be put into the training queue?
    /// </summary>
    public int PossibleForQueue => MaxCount - Count - InQueue;

    public int InQueue { get; set; }

    public DateTime ExpandBegan { get; set; }

    public DateTime ExpandFinish { get; set; }

    public Dictionary<CostType, int> TrainingCosts { get; set; }

    public Dictionary<CostType, int> UpgradeCosts { get; set; }

    public FortressUnitType UnitType { get; set; }

    #endregion Properties

    #region Methods (4)

    /// <summary>
    /// Checks if the need amount of recources is in reach for training
    /// </summary>
    public bool TrainingPossible(int count = -1)
    {
        // The default -1 means as many as still fit: MaxCount 10, Count 4 and InQueue 2 check 4
        // units, so a stone cost of 50 needs 200 saved. Time and silver costs are not checked.
        if (count == -1)
            count = PossibleForQueue;
        // The cost times count is computed in long arithmetic, so unread (int.MaxValue) or large
        // costs cannot wrap below the Saved value.
        bool stone = (long)TrainingCosts[CostType.Stone] * count <= Fortress.Resources[FortressItemType.Stone].Saved;
        bool wood = (long)TrainingCosts[CostType.Wood] * count <= Fortress.Resources[FortressItemType.Wood].Saved;
        return stone && wood;
    }

    /// <summary>
    /// Checks if the need amount of resources is in reach for upgrading
    /// </summary>
    public bool UpgradePossible()
    {
        // Upgrade affordability compares single costs, not multiples, against saved stone and
        // wood.
        bool stone = UpgradeCosts[CostType.Stone] <= Fortress.Resources[FortressItemType.Stone].Saved;
        bool wood = UpgradeCosts[CostType.Wood] <= Fortress.Resources[FortressItemType.Wood].Saved;
        // Forge level 3 caps units at 35; any forge level of 21 or more caps at 150.
        var levelmax = Fortress.Buildings[FortressBuildingType.Forge].Level >= FortressForgeUnitLevel.Length
                ? FortressForgeUnitLevel[^1]
                : FortressForgeUnitLevel[Fortress.Buildings[FortressBuildingType.Forge].Level];
        // The level compared is the one stored in the fortress's unit map for this UnitType, and
        // it must be strictly below the cap.
        bool level = levelmax > Fortress.Units[UnitType].Level;
        return stone && (wood && level);
    }

    public virtual bool Train(int count = 1)
    {
        // The training message is logged whatever the response; only the return value reflects an
        // error.
        var response = Fortress.Account.Send(new FortressBuildUnitStartCommand(UnitType, count));
        Fortress.Account.Log.writeLog(string.Format(Resources.FortressTrainingUnits,
                rm.GetString("Fortress" + Enum.GetName(UnitType.GetType(), UnitType))), LogWeight.Info,
            LogSource.Fortress);

        return !response.IsError;
    }

    public virtual bool Upgrade()
    {
        var response = Fortress.Account.Send(new FortressUpgradeUnitCommand(UnitType));
        // Logs the Level held before the request, since this method does not change it.
        Fortress.Account.Log.writeLog(
            string.Format(Resources.FortressUpgradeUnit,
                rm.GetString("Fortress" + Enum.GetName(UnitType.GetType(), UnitType)), Level), LogWeight.Info,
            LogSource.Fortress);
        return !response.IsError;
    }

    public static FortressUnitType getMatchingUnitType(FortressBuildingType fortressBuilding)
    {
        // Only Guild, MagicTower and Barracks have a matching unit; any other building throws
        // ArgumentException.
        return fortressBuilding switch
        {
            FortressBuildingType.Guild => FortressUnitType.Archer,
            FortressBuildingType.MagicTower => FortressUnitType.Magicians,
            FortressBuildingType.Barracks => FortressUnitType.Soldier,
            _ => throw new ArgumentException($"{fortressBuilding} is no handled Buildingtype", nameof(fortressBuilding))
        };
    }

    #endregion Methods
}
