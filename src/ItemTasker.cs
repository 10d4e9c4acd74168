using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// Bag and equipment chores: frees a bag slot by selling, equips a better item, makes the one-time
/// buys and feature unlocks, feeds the witch, enchants, and swaps the mannequin for the tavern.
/// The routines themselves live in SingleTimeTasker, Bag and Witch.
/// </summary>
public class ItemTasker : Tasker
{
    private static readonly UnlockableFeatureType[] UnlockedHere =
    [
        UnlockableFeatureType.Album, UnlockableFeatureType.WheelOfFortune, UnlockableFeatureType.Toilet,
        UnlockableFeatureType.HolyGrail, UnlockableFeatureType.MirrorShards, UnlockableFeatureType.Underworld,
        UnlockableFeatureType.Doll, UnlockableFeatureType.Fortress, UnlockableFeatureType.Witch,
        UnlockableFeatureType.Blacksmith, UnlockableFeatureType.IdleGame, UnlockableFeatureType.MirrorCompleted
    ];

    private readonly SingleTimeTasker chores;

    /// <summary>True while the mannequin's (bonus) set is worn.</summary>
    private bool wearsBonusEquipment;

    public ItemTasker(Account acc) : base(acc, LogSource.Equipment)
    {
        chores = new SingleTimeTasker(acc);
    }

    private Bag Bag => RefAccount.Bag;

    public void DoItems()
    {
        // Bag.Sell sells only with Settings.SellItems on.
        if (Bag.IsFull)
        {
            Bag.Sell();
        }

        if (Settings.EquipBetterItems)
        {
            // One item per fighter and pass; the next pass compares against the new equipment.
            // A companion's item goes by the equip command naming that companion.
            EquippableFighter?[] fighters = Settings.EquipCompanion
                ? [RefAccount, RefAccount.CompanionWarrior, RefAccount.CompanionMage, RefAccount.CompanionScout]
                : [RefAccount];
            foreach (var fighter in fighters.OfType<EquippableFighter>())
            foreach (var position in Bag.GetBetterItems(fighter).Take(1))
            {
                Info(string.Format(Resources.EquipBetterItem, Bag[position]?.Position.ToLocalizedString(), position, fighter.getName()));
                RefAccount.Send(new EquipCommand(position, Bag[position]!, (fighter as Companion)?.GetClass() ?? ClassType.None));
            }
        }

        chores.buyOneTimeItems();
        chores.UnlockFeature(UnlockedHere);
        chores.GiveWitchHerItemIfPossible();
        chores.checkAchievementConditions();

        if (Settings.EnchantItems && Witch.IsWitchAvailable(RefAccount.Level))
        {
            RefAccount.Server.Witch.EnchantAll(RefAccount);
        }
    }

    /// <summary>Puts on the mannequin's set (before an expedition boss), once.</summary>
    public void SwapToBonusEquipment()
    {
        if (!wearsBonusEquipment)
        {
            wearsBonusEquipment = Swap();
        }
    }

    /// <summary>Puts the battle set back on after SwapToBonusEquipment.</summary>
    public void SwapToBattleEquipment()
    {
        if (wearsBonusEquipment)
        {
            wearsBonusEquipment = !Swap();
        }
    }

    /// <summary>The mannequin swap exchanges both sets, so one command serves both directions.</summary>
    private bool Swap()
    {
        var response = RefAccount.Send(new SwapManequin());
        if (response.IsError)
        {
            Error("Could not swap the mannequin: " + response.ErrorString);
            return false;
        }

        return true;
    }
}
