using System;
using System.Resources;

namespace TorleLix.Common;

/// <summary>
/// One underworld resource: what is saved, what waits in its building and how fast it grows.
/// </summary>
public class UnderworldResource(UnderworldResourceType type, Underworld underworld)
{
    private static readonly ResourceManager rm = Properties.Resources.ResourceManager;

    public Underworld Underworld { get; } = underworld;

    public UnderworldResourceType ResourceType { get; } = type;

    public long Saved { get; set; }

    public long MaxSave { get; set; }

    public long MaxSaveNext { get; set; }

    public long InBuilding { get; set; }

    public long MaxInBuilding { get; set; }

    public long PerHour { get; set; }

    /// <summary>
    /// InBuilding plus the production since the tower timestamp (server clock), capped at
    /// MaxInBuilding.
    /// </summary>
    public double CurrentInBuilding
    {
        get
        {
            double hours = (SFTools.TimeReturnDateUtcToUnix(DateTime.Now.Subtract(Underworld.Account.Server.TimeDiff)) - (double)(Underworld.RessourceTimeStamp + 3)) / 3600d;
            return Math.Min(InBuilding + Math.Max(hours, 0) * PerHour, MaxInBuilding);
        }
    }

    /// <summary>
    /// Collects the resource from its building, unless the store is full (souls) or the gold cap
    /// is reached; ALU is collected again while some remains.
    /// </summary>
    public void Gather()
    {
        var name = rm.GetString("Underworld" + ResourceType);
        if (ResourceType == UnderworldResourceType.Souls && Saved >= MaxSave)
        {
            Underworld.Account.Log.writeLog(string.Format(Properties.Resources.FortressStorageFull, name), LogWeight.Warn, LogSource.Underworld);
            return;
        }
        if (ResourceType == UnderworldResourceType.Gold && Underworld.Account.Gold >= Underworld.Account.Server.GetMaxGold())
        {
            Underworld.Account.Log.writeLog(Properties.Resources.UnderworldGoldCapReached, LogWeight.Warn, LogSource.Underworld);
            return;
        }
        var quantity = Convert.ToInt64(CurrentInBuilding);
        if (quantity <= 0)
            return;
        // Souls are capped by the free store; gold is counted in silver, so the log shows gold.
        long amount = ResourceType switch
        {
            UnderworldResourceType.Souls => Math.Min(MaxSave - Saved, quantity),
            UnderworldResourceType.Gold => quantity / 100,
            _ => 1
        };
        var response = Underworld.Account.Send(new UnderworldGatherCommand(ResourceType));
        if (response.IsError)
        {
            Underworld.Account.Log.writeLog($"Could not gather {name}: {response.ErrorString}", LogWeight.Warn, LogSource.Underworld);
            return;
        }
        Underworld.Account.Log.writeLog(string.Format(Properties.Resources.Gathered, amount.Pretty(), name), LogWeight.Info, LogSource.Underworld);
        // One ALU is one adventure; the reply's tower list lowers InBuilding until none is left.
        if (ResourceType == UnderworldResourceType.ALU && InBuilding > 0 && InBuilding < quantity)
            Gather();
    }
}
