using System;

namespace TorleLix.Common;

/// <summary>
/// One fortress building: its level, what it produces and the price of its next level.
/// </summary>
public class FortressBuilding(FortressBuildingType type, Fortress fortress)
{
    public Fortress Fortress { get; } = fortress;

    public FortressBuildingType BuildingType { get; } = type;

    public int Level { get; set; }

    /// <summary>Time, Wood, Stone and Silver of the next level ("fortressprice").</summary>
    public EnumMap<CostType, long> UpgradeCosts { get; set; }

    /// <summary>The resource this building produces, or None.</summary>
    public FortressItemType ItemType => BuildingType switch
    {
        FortressBuildingType.Wooder => FortressItemType.Wood,
        FortressBuildingType.Stoner => FortressItemType.Stone,
        FortressBuildingType.Academy => FortressItemType.Experience,
        _ => FortressItemType.None
    };

    /// <summary>
    /// Tells the server that the construction of this building is over; with useMushrooms it is
    /// finished at once for mushrooms.
    /// </summary>
    public bool finishBuild(bool useMushrooms)
    {
        var response = Fortress.Account.Send(new FortressBuildFinishedCommand(BuildingType, useMushrooms));
        if (response.IsError)
            Fortress.Account.Log.writeLog($"Could not finish {GetBuildingName(BuildingType)}: {response.ErrorString}", LogWeight.Warn, LogSource.Fortress);
        else
            Fortress.Account.Log.writeLog(string.Format(Properties.Resources.FortressBuildingFinished, GetBuildingName(BuildingType)), LogWeight.Info, LogSource.Fortress);
        return !response.IsError;
    }

    public static string GetBuildingName(FortressBuildingType type)
    {
        return Properties.Resources.ResourceManager.GetString("FortressBuilding" + type) ?? type.ToString();
    }

    public override string ToString() => GetBuildingName(BuildingType);
}

/// <summary>
/// The gem mine: besides its level it runs the gem search.
/// </summary>
public class FortressBuildingGemMine(Fortress fortress) : FortressBuilding(FortressBuildingType.GemMine, fortress)
{
    public DateTime SearchBegan { get; set; }

    public DateTime SearchFinish { get; set; }

    public bool IsSearching => SearchFinish > DateTime.MinValue;

    /// <summary>Starts a gem search; true when the server reports no error.</summary>
    public bool StartSearch()
    {
        var response = Fortress.Account.Send(new FortressGemStoneSearchStartCommand());
        if (response.IsError)
            Fortress.Account.Log.writeLog($"Could not start the gem search: {response.ErrorString}", LogWeight.Warn, LogSource.Fortress);
        else
            Fortress.Account.Log.writeLog(Properties.Resources.FortressGemSearchStarted, LogWeight.Info, LogSource.Fortress);
        return !response.IsError;
    }

    /// <summary>
    /// Collects the found gem (a free bag slot is made first); with useMushrooms the search is
    /// finished at once. The reply's slot tells where the gem went.
    /// </summary>
    public bool finishSearch(bool useMushrooms)
    {
        Fortress.Account.Bag.MakeFreeSlot();
        var response = Fortress.Account.Send(new FortressGemStoneSearchFinishedCommand(useMushrooms));
        if (response.IsError)
        {
            Fortress.Account.Log.writeLog($"Could not finish the gem search: {response.ErrorString}", LogWeight.Warn, LogSource.Fortress);
            return false;
        }
        Fortress.Account.Log.writeLog(string.Format(Properties.Resources.FortressGemFound, response.gemMineResult ?? 0), LogWeight.Info, LogSource.Fortress);
        return true;
    }
}
