using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

/// <summary>
/// The account's fortress: buildings, resources, units and the running construction and gem
/// search, read from the fortress part of the player save and from the price keys of a reply.
/// </summary>
public class Fortress : GameElement
{
    /// <summary>First index of the fortress block in the player save (see Update).</summary>
    public const int SaveOffset = 524;

    public Fortress(Account acc) : base(nameof(Fortress), acc, LogSource.Fortress)
    {
        Buildings = Enum.GetValues<FortressBuildingType>()
            .Where(t => t != FortressBuildingType.None && t != FortressBuildingType.GemSearch)
            .ToDictionary(t => t, t => t == FortressBuildingType.GemMine ? new FortressBuildingGemMine(this) : new FortressBuilding(t, this));
        Resources = new[] { FortressItemType.Wood, FortressItemType.Stone, FortressItemType.Experience }
            .ToDictionary(t => t, t => new FortressItem(t, this));
        Units = Enum.GetValues<FortressUnitType>().ToDictionary(t => t, t => new FortressUnits(this, t));
    }

    public Dictionary<FortressBuildingType, FortressBuilding> Buildings { get; }

    public Dictionary<FortressItemType, FortressItem> Resources { get; }

    public Dictionary<FortressUnitType, FortressUnits> Units { get; }

    /// <summary>Server time (unix seconds) of the resource snapshot.</summary>
    public long RessourceTimeStamp { get; private set; }

    public int Honor { get; private set; }

    public int Rank { get; private set; }

    /// <summary>When the next attack on another fortress is free.</summary>
    public DateTime NextFreeAttack { get; private set; }

    /// <summary>The building under construction, or None.</summary>
    public FortressBuildingType ExpandBuilding { get; private set; }

    public DateTime ExpandBegan { get; private set; }

    public DateTime ExpandFinish { get; private set; }

    public bool ExpandFinishedAlready => ExpandBuilding != FortressBuildingType.None && ExpandFinish < DateTime.Now;

    public FortressBuildingGemMine GemMine => (FortressBuildingGemMine)Buildings[FortressBuildingType.GemMine];

    public bool GemSearchFinishedAlready => GemMine.IsSearching && GemMine.SearchFinish < DateTime.Now;

    /// <summary>
    /// True when the saved wood and stone (and, unless ignoreSilver, the gold) pay count times the
    /// costs. Unread costs (null) are never affordable.
    /// </summary>
    public bool CanAffordResources(EnumMap<CostType, int> costs, int count, bool ignoreSilver)
    {
        if (costs == null || count <= 0)
            return false;
        return (long)costs[CostType.Wood] * count <= Resources[FortressItemType.Wood].Saved
               && (long)costs[CostType.Stone] * count <= Resources[FortressItemType.Stone].Saved
               && (ignoreSilver || (long)costs[CostType.Silver] * count / 100d <= Account.EffectiveGold);
    }

    /// <summary>
    /// Reads the fortress block of the player save, from SaveOffset on:
    /// +0..+12 levels of buildings 1..13 (Fortress..GroupBonus); +13..+15 wood, stone, experience
    /// in their buildings; +16..+18 their capacity; +19..+21 their production per hour; +22 the
    /// resource timestamp; +23, +24 saved wood and stone; +25, +26 their store size; +27..+29
    /// soldiers, magicians, archers present; +30..+32 in training; +33..+35 the unit capacity;
    /// +36..+38 the training end of each unit; +39 the building under construction; +40, +41 its
    /// end and start; +42, +43 gem search end and start (0 = none); +44 honor; +45 rank; +46 the
    /// time of the next free attack.
    /// </summary>
    public void Update(List<string> save)
    {
        if (save == null || save.Count <= SaveOffset + 46)
            return;
        var d = save.Skip(SaveOffset).Take(47).Select(s => SFTools.ConvertToInt64(s, 0L, false)).ToArray();
        DateTime time(long unix) => unix <= 0 ? DateTime.MinValue : Account.Server.GetLocalTime(unix);

        for (var n = 1; n <= 13; n++)
            Buildings[(FortressBuildingType)n].Level = (int)d[n - 1];
        FortressItemType[] items = [FortressItemType.Wood, FortressItemType.Stone, FortressItemType.Experience];
        for (var i = 0; i < 3; i++)
        {
            Resources[items[i]].InStore = d[13 + i];
            Resources[items[i]].MaxInStore = d[16 + i];
            Resources[items[i]].PerHour = (int)d[19 + i];
        }
        RessourceTimeStamp = d[22];
        Resources[FortressItemType.Wood].Saved = d[23];
        Resources[FortressItemType.Stone].Saved = d[24];
        Resources[FortressItemType.Wood].MaxSave = d[25];
        Resources[FortressItemType.Stone].MaxSave = d[26];
        foreach (var unit in Units.Values)
        {
            var u = (int)unit.UnitType - 1;
            unit.Count = (int)d[27 + u];
            unit.InTraining = (int)d[30 + u];
            unit.MaxCount = (int)d[33 + u];
            unit.TrainingFinish = time(d[36 + u]);
        }
        ExpandBuilding = (FortressBuildingType)d[39];
        ExpandFinish = time(d[40]);
        ExpandBegan = time(d[41]);
        GemMine.SearchFinish = time(d[42]);
        GemMine.SearchBegan = time(d[43]);
        Honor = (int)d[44];
        Rank = (int)d[45];
        NextFreeAttack = time(d[46]);
    }

    private static List<long> values(string raw) => SFTools.MakeList(raw, false).Select(s => SFTools.ConvertToInt64(s, 0L, false)).ToList();

    /// <summary>"unitprice": per unit (soldier, magicians, archer) four values: time, wood, stone, silver.</summary>
    public void UpdateUnitPrice(string unitprice)
    {
        var v = values(unitprice);
        foreach (var unit in Units.Values)
        {
            var o = ((int)unit.UnitType - 1) * 4;
            if (v.Count < o + 4)
                continue;
            unit.TrainingCosts = new() { [CostType.Time] = (int)v[o], [CostType.Wood] = (int)v[o + 1], [CostType.Stone] = (int)v[o + 2], [CostType.Silver] = (int)v[o + 3] };
        }
    }

    /// <summary>"upgradeprice": per unit three values: next level, wood, stone.</summary>
    public void UpdateUnitUpgradePrice(string upgradeprice)
    {
        var v = values(upgradeprice);
        foreach (var unit in Units.Values)
        {
            var o = ((int)unit.UnitType - 1) * 3;
            if (v.Count < o + 3)
                continue;
            unit.UpgradeCosts = new() { [CostType.NextLevel] = (int)v[o], [CostType.Wood] = (int)v[o + 1], [CostType.Stone] = (int)v[o + 2] };
        }
    }

    /// <summary>"unitlevel": the levels of soldiers, magicians and archers.</summary>
    public void UpdateUnitLevels(string unitlevel)
    {
        var v = values(unitlevel);
        foreach (var unit in Units.Values)
        {
            if (v.Count >= (int)unit.UnitType)
                unit.Level = (int)v[(int)unit.UnitType - 1];
        }
    }

    /// <summary>"fortressprice": per building 1..12 (Fortress..Wall) four values: time, wood, stone, silver.</summary>
    public void UpdateBuildingPrices(string fortressprice)
    {
        var v = values(fortressprice);
        for (var n = 1; n <= 12; n++)
        {
            if (v.Count >= n * 4)
                Buildings[(FortressBuildingType)n].UpgradeCosts = prices(v, (n - 1) * 4);
        }
    }

    /// <summary>"fortressGroupPrice": time, wood, stone, silver of the next group bonus level.</summary>
    public void UpdateGroupBonusPrices(string fortressGroupPrice)
    {
        var v = values(fortressGroupPrice);
        if (v.Count >= 4)
            Buildings[FortressBuildingType.GroupBonus].UpgradeCosts = prices(v, 0);
    }

    private static EnumMap<CostType, long> prices(List<long> v, int o) =>
        new() { [CostType.Time] = v[o], [CostType.Wood] = v[o + 1], [CostType.Stone] = v[o + 2], [CostType.Silver] = v[o + 3] };
}
