/*
 * Tracks the blacksmith's dismantle state for one account and performs single dismantle requests.
 * Remaining dismantles and the last-spend time come from server data passed to update. The count
 * of dismantled items that had a sell value is kept per day in the database and is reset when its
 * stored date is older than today. DismantleAllowed and IsAllowedToDismantle combine level, pet,
 * setting and daily-value limits, and Dismantle sends the request for one bag position and updates
 * the counters from the outcome.
 */
using TorleLix.Utilities;

namespace TorleLix.Common;

public class Blacksmith : GameElement
{
    /// <summary>
    /// Date the stored daily count belongs to; it is compared with today to decide when the count
    /// resets.
    /// </summary>
    private DateTime ValueDismantledSet;
    private int valueDismantledToday;

    public Blacksmith(Account acc) : base(nameof(Blacksmith), acc, LogSource.Account)
    {
        (ValueDismantledSet, valueDismantledToday) = DatabaseManager.GetDismantledItemCount(acc);
    }

    public int DismantleLeft { get; private set; }

    /// <summary>
    /// Reading this on a later day resets the count to 0 and writes that reset to the database
    /// first, so the daily maximum starts fresh each day.
    /// </summary>
    public int ValueDismantledToday
    {
        get
        {
            if (ValueDismantledSet < DateTime.Today)
            {
                valueDismantledToday = 0;
                DatabaseManager.SetDismantledItemCount(Account, DateTime.Today, 0);
                ValueDismantledSet = DateTime.Today;
            }

            return valueDismantledToday;
        }
        // Every change is persisted together with today's date.
        private set
        {
            DatabaseManager.SetDismantledItemCount(Account, DateTime.Today, value);
            valueDismantledToday = value;
        }
    }

    public bool DismantleAllowed => Account.Level >= 90
                                    && DismantleLeft > 0
                                    && Account.PetCollection.TotalNumberOfCollectedPets > 0
                                    && Account.Settings.BlackSmithDismantle;

    public int Arcane { get; set; }
    public int Metal { get; set; }

    public DateTime LastSpend { get; private set; }

    public void update(string smith)
    {
        // Field 0 is the number of dismantles left and field 1 a server timestamp that is
        // converted to local time.
        var tmp = smith.MakeList(false).Select(value => value.ConvertToInt64()).ToArray();
        DismantleLeft = (int) tmp[0];
        LastSpend = Account.Server.GetLocalTime(tmp[1]);
    }

    public bool IsAllowedToDismantle(Item pItem)
    {
        if (!DismantleAllowed || !pItem.CanEqip)
            return false;
        if (pItem is Weapon weapon
            && weapon.Class is ClassType.Scout or ClassType.Mage
            && DismantleLeft < 2) //Keep at least 1 exchange which alternates
            return false;
        // Items without a sell value pass here whenever the earlier checks do; items with one pass
        // only while today's count is below the configured maximum, e.g. with a maximum of 5 a
        // valued item is refused once 5 have been dismantled today.
        return pItem.SellPrice == 0 || ValueDismantledToday < Account.Settings.BlackSmithDismantleMaxValueItems;
    }

    /// <summary>
    /// DismantleLeft is lowered here only when the server reports the daily limit; otherwise it is
    /// set through update.
    /// </summary>
    public bool Dismantle(Item pItem, BagPosition pos)
    {
        //Stop if there is nothing to do
        if (DismantleLeft <= 0)
            return false;
        Account.Log.writeLog(string.Format(Properties.Resources.ItemDismantle, pItem.Position.ToLocalizedString(),
            pItem.getCurrentMaxProfit(Account)), LogWeight.Info, LogSource.Shop);
        var response = Account.Send(new BlacksmithCommand(BlacksmithCommandType.Disenchant, pos));
        if (response.IsError)
        {
            Account.Log.writeLog(
                string.Format(Properties.Resources.ItemDismantleError, response.ErrorString) + Environment.NewLine
                                                                                              + "Debug: Pos:" +
                                                                                              pItem?.Position +
                                                                                              ", spec.:" +
                                                                                              pItem?.Identifier +
                                                                                              ", Free:" + DismantleLeft,
                LogWeight.Error, LogSource.Shop);
            // Setting DismantleLeft to 0 makes DismantleAllowed false, which ends the tasker's
            // loop.
            if (response.ErrorType == ResponseType.ERR_NO_MORE_DISMANTLE_TODAY)
                DismantleLeft = 0;
            return false;
        }

        // Only items with a sell value count against the daily maximum.
        if (pItem.SellPrice > 0)
            ValueDismantledToday++;
        return true;
    }
}
