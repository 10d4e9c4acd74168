/*
 * Keeps one account's underworld state: building levels, unit data, resources, the running upgrade
 * and upgrade prices, all read by index from server response lists. UpdateTowerResponse sets
 * levels and resources and marks the underworld enabled or disabled. The two price methods fill
 * cost maps per building and per unit. GetNextBuilding picks the next building to upgrade, either
 * from a custom priority list or by lowest level and silver cost. Attack runs one PvP fight and
 * logs its reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class Underworld : GameElement
{
    public readonly List<UnderworldBuildingType> MandatoryUpgrades = [];
    /// <summary>
    /// A random extra wait of 1 to 2 minutes, fixed per instance, added to the finish time before
    /// an upgrade counts as finishable.
    /// </summary>
    private readonly double _upgradeExtraWait = Random.Shared.NextDouble() + 1.0d;

    public Underworld(Account acc) : base(nameof(Underworld), acc, LogSource.Underworld)
    {
        // Each building type except None gets a building, each unit type gets a units entry, and
        // resources skip the enum's default value.
        Buildings = Enum.GetValues<UnderworldBuildingType>().Where(type => type != UnderworldBuildingType.None)
            .ToDictionary(type => type, type => new UnderworldBuilding(type, this));
        Units = Enum.GetValues<UnderworldUnitType>()
            .ToDictionary(type => type, type => new UnderworldUnits(type, this));
        Resources = Enum.GetValues<UnderworldResourceType>().Where(type => type != default)
            .ToDictionary(type => type, type => new UnderworldResource(type, this));
    }

    public int Rank { get; set; } = -1;

    public int Level { get; private set; }

    public int RessourceTimeStamp { get; private set; }

    public DateTime UpgradeBegan { get; private set; }

    public DateTime UpgradeFinish { get; private set; }

    public UnderworldBuildingType BuildingUpgrade { get; private set; }


    public Dictionary<UnderworldResourceType, UnderworldResource> Resources { get; }

    public Dictionary<UnderworldBuildingType, UnderworldBuilding> Buildings { get; }

    public Dictionary<UnderworldUnitType, UnderworldUnits> Units { get; }

    public int LuredToday { get; private set; }

    public bool IsEnabled { get; private set; }

    /// <summary>
    /// Daily lures follow the gate level, capped at 5.
    /// </summary>
    public int MaxLures => Math.Min(Buildings[UnderworldBuildingType.Gate].Level, 5);

    public bool IsUpgradeFinishable()
    {
        // With no building upgrading, the finish time is not looked at.
        if (BuildingUpgrade == UnderworldBuildingType.None)
        {
            return false;
        }

        // UpgradeFinish is built through Server.GetLocalTime and is compared here with
        // DateTime.Now.
        return UpgradeFinish.AddMinutes(_upgradeExtraWait) < DateTime.Now;
    }


    public void UpdateTowerResponse(List<string> data)
    {
        // Resets every building level to zero and clears IsEnabled; unit and resource values keep
        // what they held before.
        void disableUnderworld()
        {
            foreach (var building in Buildings.Values)
            {
                building.Level = 0;
            }

            IsEnabled = false;
        }

        // Responses with fewer than 10 entries are ignored and leave all state unchanged.
        if (Account == null || data.Count < 10)
        {
            return;
        }

        // A null anywhere in the chain makes this comparison false, so missing fortress data does
        // not disable the underworld; only a known gem mine level below 10 does.
        if (Account.Fortress?.Buildings?[FortressBuildingType.GemMine]?.Level < 10)
        {
            disableUnderworld();
            return;
        }

        foreach (UnderworldBuildingType buildingType in Enum.GetValues(typeof(UnderworldBuildingType)))
        {
            if (buildingType == UnderworldBuildingType.None)
            {
                continue;
            }

            // Building levels sit at 447 plus the enum value, e.g. a type with value 1 reads index
            // 448.
            Buildings[buildingType].Level = int.Parse(data[447 + (int)buildingType]);
        }

        // Buildings keep the levels just read even when the heart is below level 1.
        if (Buildings[UnderworldBuildingType.HeartOfDarkness].Level <= 0)
        {
            disableUnderworld();
            return;
        }

        IsEnabled = true;

        foreach (UnderworldUnitType type in Enum.GetValues(typeof(UnderworldUnitType)))
        {
            // Each unit type owns a block of 148 entries starting at 146, e.g. value 1 starts at
            // 146 and value 2 at 294; the slice passes everything from that start on.
            var d = 146 + ((int)type - 1) * 148;
            Units[type].Update(data.Slice(d, data.Count - d));
        }

        Resources[UnderworldResourceType.Souls].InBuilding = SFTools.ConvertToInt64(data[459], 0L, false);
        Resources[UnderworldResourceType.Souls].MaxInBuilding = SFTools.ConvertToInt64(data[460], 0L, false);
        Resources[UnderworldResourceType.Souls].MaxSave = SFTools.ConvertToInt64(data[461], 0L, false);
        Resources[UnderworldResourceType.Souls].MaxSaveNext = SFTools.ConvertToInt64(data[462], 0L, false);
        Resources[UnderworldResourceType.Souls].PerHour = SFTools.ConvertToInt64(data[463], 0L, false);
        // Gold and ALU saved amounts are reset to zero here, while the souls' Saved value is left
        // as it was.
        Resources[UnderworldResourceType.Gold].Saved = 0L;
        Resources[UnderworldResourceType.Gold].InBuilding = SFTools.ConvertToInt64(data[464], 0L, false);
        Resources[UnderworldResourceType.Gold].MaxInBuilding = SFTools.ConvertToInt64(data[465], 0L, false);
        Resources[UnderworldResourceType.Gold].PerHour = SFTools.ConvertToInt64(data[466], 0L, false);

        Resources[UnderworldResourceType.ALU].Saved = 0L;
        Resources[UnderworldResourceType.ALU].InBuilding = SFTools.ConvertToInt64(data[473], 0L, false);
        Resources[UnderworldResourceType.ALU].MaxInBuilding = SFTools.ConvertToInt64(data[474], 0L, false);
        Resources[UnderworldResourceType.ALU].PerHour = 0L;
        RessourceTimeStamp = int.Parse(data[467]);

        BuildingUpgrade = (UnderworldBuildingType)int.Parse(data[468]);
        UpgradeFinish = Account.Server.GetLocalTime(long.Parse(data[469]));
        UpgradeBegan = Account.Server.GetLocalTime(long.Parse(data[470]));

        Level = int.Parse(data[471]);
        LuredToday = int.Parse(data[472]);
    }


    public void Attack(string opponent)
    {
        // A null OtherPlayer is reported with the renamed-favorite message and ends the attack.
        var enemy = Account.Send(new CharacterCommand(opponent)).OtherPlayer;
        if (enemy == null)
        {
            WarnFmt(Properties.Resources.UnderworldFavoriteRenamed, opponent);
            return;
        }

        GuildPlayer guildPlayer = new(Account.Server);
        guildPlayer.UpdateWithOther(enemy);
        // Copying from the enemy comes first. PlayerID is then set from the enemy's PlayerID.
        guildPlayer.PlayerID = enemy.PlayerID;

        InfoFmt(Properties.Resources.UnderworldStartFight, guildPlayer.Name);
        var response = Account.Send(new UnderworldStartPVPCommand(guildPlayer));

        // An error or a missing reward only logs a warning. On success the message gives the
        // result, the souls from XPChange, and MushChange when it is above zero.
        if (response.IsError)
        {
            var error = response.ErrorString;
            Warn("Error attacking " + guildPlayer.Name + " in the underworld: " + error);
        }
        else
        {
            var battleReward = response.FightResponse?.Reward;
            if (battleReward == null)
            {
                Warn("No valid response after UnderworldAttack");
            }
            else
            {
                var message = battleReward.Won ? Properties.Resources.gewonnen : Properties.Resources.verloren;
                var attack = string.Format(Properties.Resources.Arenaattack, guildPlayer.Name, message);
                attack += Environment.NewLine;
                attack = attack + Properties.Resources.UnderworldSouls + ": " + battleReward.XPChange.Pretty();
                var mushChange = battleReward.MushChange;
                if (mushChange > 0)
                {
                    attack = attack + " (+" + mushChange.Pretty() + ")";
                }

                Account.Underworld.Info(attack);
            }
        }
    }

    public void UpdateBuildingUpgradePrice(string underworldprice)
    {
        // Each building reads three entries in a row: time, silver, then souls.
        EnumMap<CostType, long> getPrices(List<string> data) => new()
        {
            [CostType.Time] = SFTools.ConvertToInt64(data[0], 0L, false),
            [CostType.Silver] = SFTools.ConvertToInt64(data[1], 0L, false),
            [CostType.Souls] = SFTools.ConvertToInt64(data[2], 0L, false)
        };

        var values = SFTools.MakeList(underworldprice, false);
        foreach (UnderworldBuildingType buildingType in Enum.GetValues(typeof(UnderworldBuildingType)))
        {
            if (buildingType == UnderworldBuildingType.None)
            {
                continue;
            }

            // Offsets start at 0 for enum value 1, e.g. value 3 reads entries 6 to 8 of the
            // slice's source.
            var offset = ((int)buildingType - 1) * 3;
            Buildings[buildingType].UpgradeCosts = getPrices(values.Slice(offset, values.Count - offset));
        }
    }

    public void UpdateUnitUpgradePrice(string underworldupgradeprice)
    {
        var data = SFTools.MakeList(underworldupgradeprice, false);
        // Each unit reads three entries from its offset: next level, silver, then souls.
        EnumMap<CostType, int> getPrices(int offset) => new()
        {
            [CostType.NextLevel] = int.Parse(data[offset]),
            [CostType.Silver] = int.Parse(data[offset + 1]),
            [CostType.Souls] = int.Parse(data[offset + 2])
        };
        Units[UnderworldUnitType.Goblin].UpgradeCosts = getPrices(0);
        Units[UnderworldUnitType.Troll].UpgradeCosts = getPrices(3);
        Units[UnderworldUnitType.Keeper].UpgradeCosts = getPrices(6);
    }


    // for first time gold pit pump in wait for upgrades building
    public UnderworldBuildingType FirstUpgradeableBuildingWithoutGoldPit()
    {
        // Returns the first building, in the dictionary's enumeration order, that is not the gold
        // pit and is below level 15, or None when there is no such building.
        foreach (var building in Buildings.Values)
        {
            if (building.BuildingType != UnderworldBuildingType.GoldPit && building.Level < 15)
            {
                return building.BuildingType;
            }
        }

        return UnderworldBuildingType.None;
    }

    public UnderworldBuilding GetNextBuilding()
    {
        // Both orders require IsUpgradable and, with IgnoreUnitBuildings set, no recruitable unit
        // type. The custom order further needs the building to be in the priority list and to
        // match the last mandatory upgrade whenever any are listed.
        bool IsBuildingUpgradeAvailable(UnderworldBuilding building, bool forCustomOrder)
        {
            var buildingType = building.BuildingType;
            if (forCustomOrder && MandatoryUpgrades.Count > 0 && buildingType != MandatoryUpgrades.Last())
            {
                return false;
            }

            if (!building.IsUpgradable())
            {
                return false;
            }

            var settings = Account.Settings;
            if (forCustomOrder && !settings.UnderworldOrderPriority.Contains(buildingType))
            {
                return false;
            }

            // skip unit buildings
            if (settings.IgnoreUnitBuildings)
            {
                if (buildingType.RecruitableUnitType() != null)
                {
                    return false;
                }
            }

            return true;
        }

        var settings = Account.Settings;
        if (settings.UnderworldBuildingOrder == BuildingOrder.Custom)
        {
            var prioList = settings.UnderworldOrderPriority;

            // building with the highest priority according to the custom list
            var bestMatch =
                Buildings.Values.Where(t => IsBuildingUpgradeAvailable(t, true))
                    .MinBy(t => prioList.IndexOf(t.BuildingType));
            if (bestMatch != null)
            {
                return bestMatch;
            }

            // Once the custom list is used up, the setting itself is switched to Even, so the even
            // search below runs in this same call.
            Info(Properties.Resources.CustomOrderFinished);
            settings.UnderworldBuildingOrder = BuildingOrder.Even;
        }

        // Any other order setting yields no building. For Even, the lowest level wins and silver
        // cost breaks ties, e.g. two level-3 buildings costing 500 and 800 silver give the 500
        // one; the result is null when none qualifies.
        if (settings.UnderworldBuildingOrder != BuildingOrder.Even)
        {
            return null;
        }

        // even distributed - cheapest building in folges order till max level
        return Buildings.Values.Where(t => IsBuildingUpgradeAvailable(t, false))
            .MinBy(t => ((t.Level, t.UpgradeCosts[CostType.Silver])));
    }
}
