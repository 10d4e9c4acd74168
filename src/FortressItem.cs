/*
 * Models one fortress resource store. It estimates current stock from the last snapshot, the
 * production rate and the server time offset. It also sends a gather command and logs an estimated
 * gain.
 */
using TorleLix.Properties;
using System;
using System.Resources;

namespace TorleLix.Common;

public class FortressItem(FortressItemType type, Fortress _fort)
{
    #region Fields (1)

    private static readonly ResourceManager rm = Resources.ResourceManager;

    #endregion Fields

    #region Properties (10)

    public Fortress Fortress { get; set; } = _fort;

    public FortressItemType ItemType { get; set; } = type;

    public long Saved { get; set; }

    public long MaxSave { get; set; }

    public long MaxSaveNext { get; set; }

    public long InStore { get; set; }

    public long MaxInStore { get; set; }

    public int PerHour { get; set; }

    public double CurrentInStore
    {
        get
        {
            // Elapsed seconds are server-adjusted now minus the snapshot timestamp plus three,
            // converted to hours and clamped at zero. InStore 100, PerHour 60 and 30 minutes
            // elapsed give 130, capped at MaxInStore.
            double diff = SFTools.TimeReturnDateUtcToUnix(DateTime.Now.Subtract(Fortress.Account.Server.TimeDiff)) -
                          (Fortress.RessourceTimeStamp + 3);
            diff /= 3600d; // sec => h
            if (diff < 0d)
                diff = 0d;
            var store = InStore + diff * PerHour;
            if (store > MaxInStore)
                store = MaxInStore;
            return store;
        }
    }


    public TimeSpan FinishDate
    {
        get
        {
            double remain = MaxInStore - CurrentInStore;
            if (remain < 0d)
                remain = 0d;
            double perSec = PerHour / 60d / 60d;
            // Remaining capacity divided by the per-second rate gives seconds until full, then
            // shifted by the server time offset.
            return TimeSpan.FromSeconds(remain / perSec).Subtract(Fortress.Account.Server.TimeDiff);
        }
    }

    #endregion Properties

    #region Methods (2)

    public void Gather()
    {
        // Once savings reach MaxSave, non-experience stores only warn and send nothing; experience
        // skips this check.
        if (Saved >= MaxSave && ItemType != FortressItemType.Experience)
        {
            Fortress.Account.Log.writeLog(string.Format(Resources.FortressStorageFull,
                                          rm.GetString("Fortress" + ItemType)), LogWeight.Warn, LogSource.Fortress);
            return;
        }

        var gain = (int)CurrentInStore;
        // The logged amount is a guess, not read from the response: Saved 900, MaxSave 1000 and
        // gain 250 report 100.
        long guessedResult = ItemType == FortressItemType.Experience ? gain : gain > MaxSave - Saved ? MaxSave - Saved : gain;
        var response = Fortress.Account.Send(new FortressGatherCommand(ItemType));
        var text = rm.GetString("Gathered" + ItemType);
        Fortress.Account.Log.writeLog(string.Format(text, Extensions.Pretty(guessedResult)), LogWeight.Info, LogSource.Fortress);
    }

    /// <summary>
    /// Maps Wood, Stone and Experience to 1, 2 and 3, and any other type to 0.
    /// </summary>
    public static int getIntFromEnum(FortressItemType type)
    {
        return type switch
        {
            FortressItemType.Wood => 1,
            FortressItemType.Stone => 2,
            FortressItemType.Experience => 3,
            _ => 0,
        };
    }

    #endregion Methods
}
