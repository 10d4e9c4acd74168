/*
 * Maps each Mount to its speed, display text and price. It also performs the lease: resources are
 * checked in turn, and the command is sent only when the new mount is at least as fast as the
 * current one.
 */
namespace TorleLix.Common;

public static class MountTypeExtension {
    public static int Speed(this Mount type) => type switch {
        Mount.Cow => 10,
        Mount.Horse => 20,
        Mount.Tiger => 30,
        Mount.Dragon => 50,
    };

    public static string LocalizedString(this Mount type) =>
        type switch {
            Mount.Cow => Properties.Resources.Kuh,
            Mount.Horse => Properties.Resources.Pferd,
            Mount.Tiger => Properties.Resources.Tiger,
            Mount.Dragon => Properties.Resources.Drache,
        };

    /// <summary>
    /// returns gold price for the mount type
    /// </summary>
    public static (double GoldPrice, int MushroomsPrice) Price(this Mount type) => type switch {
        Mount.Cow => (1, 0),
        Mount.Horse => (5, 0),
        Mount.Tiger => (10, 1),
        Mount.Dragon => (0, 25),
    };

    public static BuyMountError Lease(this Mount mountType, Account acc, bool ignoreMinGold = false, bool ignoreMinMushrooms = false) {
        var (gold, mushrooms) = mountType.Price();
        if (mushrooms > 0) {
            // Unless ignored, the MinMushrooms reserve is kept back. For example, 3 mushrooms with
            // a reserve of 3 leaves 0, so a 1-mushroom mount fails.
            if (mushrooms > (ignoreMinMushrooms ? acc.Mushrooms : acc.Mushrooms - acc.Settings.MinMushrooms)) {
                acc.Log.writeLog(string.Format(Properties.Resources.MountError, Properties.Resources.MountCauseMush), LogWeight.Warn, LogSource.Tavern);
                return BuyMountError.NotEnoughMushrooms;
            }
        }
        // Price entries of 0 gold skip this check. On a gold shortfall, unless saving is excluded,
        // a MoneySaver request is queued whose callback retries Lease with ignoreMinGold true.
        // NotEnoughGold is returned either way.
        if (gold > (ignoreMinGold ? acc.Gold : acc.EffectiveGold) && gold > 0) {
            if (!acc.Settings.ExcludeMountFromSave)
            {
                acc.Log.writeLog(string.Format(Properties.Resources.ItemsCurrentlySavedFor , acc.SavingsCount), LogWeight.Warn, LogSource.Tavern);
                acc.Taskers.MoneySaver.saveMoney(gold, () => mountType.Lease(acc, true, ignoreMinMushrooms), acc, mountType, string.Format(Properties.Resources.SaveMoneyLeaseMount, gold));
            }
            acc.Log.writeLog(string.Format(Properties.Resources.MountError, Properties.Resources.MountCauseGold), LogWeight.Warn, LogSource.Tavern);
            return BuyMountError.NotEnoughGold;
        }
        // A current mount that is faster than the requested one falls through to Other without
        // sending a command.
        if (!acc.Mount.HasValue || acc.Mount.Value.Speed() <= mountType.Speed()) {
            acc.Log.writeLog(Properties.Resources.mountVerlaengern, LogWeight.Info, LogSource.Tavern);
            var response = acc.Send(new LeaseMountCommand(mountType));
            if (!response.IsError) {
                if (mushrooms > 0) {
                    acc.Log.writeLog(string.Format(Properties.Resources.MountBoughtMush, mushrooms), LogWeight.Info, LogSource.Mushrooms);
                }
                return BuyMountError.None;
            }
            acc.Log.writeLog("Error while buying mount: " + response.ErrorString, LogWeight.Warn, LogSource.Tavern);
        }
        return BuyMountError.Other;
    }
}
