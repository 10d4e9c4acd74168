/*
 * Keeps the account's mount active. DoMount first checks MountNeeded, which looks at settings,
 * remaining mount time, a six-hour retry pause and current mount speed. It then leases the chosen
 * mount and can step down to a cheaper one when mushrooms run short. lastMountTry links the two
 * steps, since each DoMount attempt restarts the pause.
 */
using TorleLix.Common;
using System;

namespace TorleLix.Common;
public class MountTasker : Tasker {
    public MountTasker(Account acc) : base(acc, LogSource.Tavern) {
        Acc = acc;
    }

    public void DoMount() {
        if (!MountNeeded()) {
            return;
        }
        Mount? wantedMount = Settings.Mount;
        if (!wantedMount.HasValue) {
            wantedMount = Mount.Cow;
            Error("You have no mount chosen, but activated buying, going to buy cheapest mount!");
        }
        
        // When BuyLowerMountWhenMushroomsTooLow is set, a mushroom shortfall retries with the enum
        // value one lower. When that value is not defined, the result is null and the loop ends.
        while (wantedMount.HasValue) {
            var lease = wantedMount.Value.Lease(Acc, Settings.ExcludeMountFromSave, Settings.ExcludeMountFromSaveMushrooms);
            
            if (Settings.BuyLowerMountWhenMushroomsTooLow && lease == BuyMountError.NotEnoughMushrooms) {
                wantedMount = Enum.IsDefined(typeof(Mount), (Mount)wantedMount - 1)
                    ? (Mount)wantedMount - 1 : null;
                continue;
            }
            break;
        }
        lastMountTry = DateTime.Now;
    }

    DateTime lastMountTry;
    Account  Acc;

    bool MountNeeded() {
        if (!Settings.BuyMount || !Acc.Initialised) {
            return false;
        }
        // Renews only when less than one full day of mount time is left.
        if ((Acc.MountEnd - DateTime.Now).TotalDays >= 1) {
            return false;
        }
        if (lastMountTry != DateTime.MinValue) {
            if ((DateTime.Now - lastMountTry).TotalHours < 6) {
                return false;
            }
        }
        // With no mount chosen, the wanted speed is 10, the Cow's speed. A current mount faster
        // than the wanted one blocks renewal, while an equal speed allows it.
        int wantedSpeed = Settings.Mount.HasValue ? Settings.Mount.Value.Speed() : 10;
        if (Acc.Mount.HasValue) {
            if (Acc.Mount.Value.Speed() > wantedSpeed) {
                return false;
            }
        }
        return true;
    }
}
