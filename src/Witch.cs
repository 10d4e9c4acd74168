/*
 * Holds the cauldron state parsed from a server list: the required item type, whether the cauldron
 * is bubbling, and progress. It also keeps a map from equipment type to the enchantment index the
 * server expects. Update(string) rebuilds this state and raises OnNewEnchantment when the cauldron
 * starts bubbling. Enchant and EnchantCompanion look up that map and send the command. EnchantAll
 * runs DoEnchanting for the account and its three companions and defers unaffordable enchantments
 * to the money saver. DropItem, Enchant, EnchantCompanion and the static Update require level 66.
 */
namespace TorleLix.Common;

using System;
using System.Collections.Generic;

public class Witch : BaseClass
{
    /// <summary>
    /// Maps each item type to the 1-based position of its entry in the server list; cleared and
    /// rebuilt on every Update.
    /// </summary>
    private readonly Dictionary<ItemType, int> roles = [];

    public Witch() : base(nameof(Witch))
    {
    }

    public ItemType RequiredItem { get; private set; }

    public bool CauldronBubbling { get; private set; }

    public double Progress { get; private set; }

    /// <summary>
    /// True once 9 or more types are mapped.
    /// </summary>
    public bool AllRolesUnlocked => roles is not { Count: < 9 };


    public event EventHandler? OnNewEnchantment;

    /// <summary>
    /// Returns false below level 66; otherwise it sends a poll so that the server reply refreshes
    /// this state, and then notifies listeners.
    /// </summary>
    public static bool Update(Account acc)
    {
        if (!IsWitchAvailable(acc.getLevel())) return false;
        acc.Log.writeLog("Aktualisiere Hexeninfos", LogWeight.Debug, LogSource.Witch);
        acc.Send(new PollCommand());
        acc.NotifyPropertyChanged(nameof(Witch));
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] // two login replies may arrive at once
    public void Update(string witch)
    {
        var x = SFTools.MakeList(witch);
        // A "0" in field 5 means not bubbling, and the required type comes from field 3. Any other
        // value marks the cauldron as bubbling, and the event fires only on the change from false
        // to true.
        if (x[5] == "0")
        {
            RequiredItem = (ItemType)int.Parse(x[3]);
            CauldronBubbling = false;
        }
        else
        {
            var oldValue = CauldronBubbling;
            CauldronBubbling = true;
            if (!oldValue)
                BaseProgram.InvokeEvent(OnNewEnchantment, this, EventArgs.Empty);
            RequiredItem = ItemType.None;
        }

        // Progress is recomputed only while an item is required, otherwise it keeps its last
        // value. Example: 30 of 120 gives 25; an empty current counts as 0, and a max of -1 forces
        // 100.
        if (RequiredItem != ItemType.None)
        {
            var max = double.Parse(x[2]);
            var current = double.Parse(x[1] == "" ? "0.0" : x[1]);
            Progress = current / max * 100;
            if (max == -1)
                Progress = 100;
        }


        roles.Clear();
        // Field 7 is the entry count, and the entries start at field 9 in steps of 3. Example:
        // entry i=1 reads field 12, and a value of 31 gives 30, which maps to Torso and is stored
        // as index 2.
        var role_anz = int.Parse(x[7]);
        for (var i = 0; i < role_anz; i++)
        {
            var z = int.Parse(x[(9 + 3 * i)]) - 1;
            ItemType pos;
            switch (z)
            {
                case 10:
                    pos = ItemType.Weapon;
                    break;
                case 30:
                    pos = ItemType.Torso;
                    break;
                case 40:
                    pos = ItemType.Shoes;
                    break;
                case 50:
                    pos = ItemType.Hand;
                    break;
                case 60:
                    pos = ItemType.Helmet;
                    break;
                case 70:
                    pos = ItemType.Belt;
                    break;
                case 80:
                    pos = ItemType.Amulet;
                    break;
                case 90:
                    pos = ItemType.Ring;
                    break;
                case 100:
                    pos = ItemType.Talisman;
                    break;
                default:
                    pos = ItemType.None;
                    break;
            }

            // Add throws on a duplicate key, for example when two unmapped values both give None,
            // and the exception leaves Update.
            roles.Add(pos, i + 1);
        }
    }

    public void Enchant(Account acc, ItemType i)
    {
        if (!IsWitchAvailable(acc.getLevel())) return;
        // Types with no entry are skipped silently, and nothing is sent.
        if (!roles.TryGetValue(i, out var z)) return;

        var response = acc.Send(new EnchantItemCommand(z));

        if (!response.IsError)
        {
            acc.Log.writeLog(string.Format(Properties.Resources.VerzauberungAngewendet, roles[i], i),
                LogWeight.Info, LogSource.Witch);
        }
        else if (response.ErrorType == ResponseType.ERR_TOO_EXPENSIVE_GOLD)
        {
            acc.Log.writeLog(Properties.Resources.Verzauberungzuteuer, LogWeight.Info, LogSource.Witch);
        }
    }

    public void EnchantCompanion(Companion companion, ItemType i)
    {
        var acc = companion.Account;
        if (!IsWitchAvailable(acc.getLevel())) return;
        if (!roles.TryGetValue(i, out var position)) return;


        // Only the weapon can be enchanted for a companion; this is checked after the lookup.
        if (i != ItemType.Weapon) return;
        var command = new EnchantCompanionItemCommand(position, companion.GetClass());

        var response = acc.Send(command);

        if (!response.IsError)
        {
            acc.Log.writeLog(string.Format(Properties.Resources.VerzauberungAngewendetCompanion, roles[i], i, companion.getName()),
                LogWeight.Info, LogSource.Witch);
        }
        else if (response.ErrorType == ResponseType.ERR_TOO_EXPENSIVE_GOLD)
        {
            acc.Log.writeLog(string.Format(Properties.Resources.VerzauberungzuteuerCompanion, companion.getName()),
                LogWeight.Info, LogSource.Witch);
        }
    }

    public static bool IsWitchAvailable(int level) => level >= 66;


    public void EnchantAll(Account acc, bool ignoreMinGold = false)
    {
        DoEnchanting(acc, acc, ignoreMinGold);
        // A missing companion is null and is skipped by DoEnchanting.
        DoEnchanting(acc, acc.CompanionWarrior, ignoreMinGold);
        DoEnchanting(acc, acc.CompanionMage, ignoreMinGold);
        DoEnchanting(acc, acc.CompanionScout, ignoreMinGold);
    }

    private void DoEnchanting(Account acc, EquippableFighter? fighter, bool ignoreMinGold)
    {
        if (fighter == null)
            return;

        if (!(fighter is Account) && !(fighter is Companion))
            throw new ArgumentException("Fighter must be Account or Companion", nameof(fighter));

        // The enchantment price serves both the gold check and the saving amount for each item.
        var maxGold = acc.EnchantmentPrice;
        var wantToSave = 0;
        foreach (var pos in Enum.GetValues<ItemType>())
        {
            if (pos.EquipPosition() is null ||
                acc.Settings.ExcludeItemsFromEnchantment.Contains(pos))
                continue;

            // Companions are only considered for their weapon slot.
            if (fighter is Companion && pos != ItemType.Weapon)
                continue;

            var item = fighter.getItem(pos);
            if (item == null || item.Enchantment != Enchantment.None) continue; // Brauche ich nicht zu bearbeiten

            // Example: 10000 gold, price 3000 and MinGold 8000 give 7000, which is below 8000. The
            // item is skipped, and 3000 is added to the savings when SaveMoney is on.
            if (acc.Gold - maxGold < (ignoreMinGold ? 0 : acc.MinGold)) // Reserve an Gold
            {
                if (acc.Settings.SaveMoney)
                    wantToSave += (int)maxGold;
                continue;
            }

            if (fighter is Account)
                Enchant(acc, pos);
            else if (fighter is Companion companion)
                EnchantCompanion(companion, pos);
        }

        if (wantToSave > 0)
        {
            // The retry passes ignoreMinGold true, so the deferred run needs only the price itself
            // and not the reserve.
            acc.Taskers.MoneySaver.saveMoney(wantToSave, () => DoEnchanting(acc, fighter, true),
                this, acc, string.Format(Properties.Resources.SaveMoneyEnchantAll + " ({1})", wantToSave, fighter.getName()));
        }
    }

    /// <summary>
    /// Throws an item into the cauldron
    /// </summary>
    /// <param name="acc">The player to do it from</param>
    /// <param name="positions">The positions to throw into the cauldron</param>
    /// <returns>true if the operation was (probably) successful</returns>
    public static bool DropItem(Account acc, params BagPosition[] positions)
    {
        if (positions.Length == 0)
            return false;

        if (!IsWitchAvailable(acc.getLevel()))
            return false;

        // Polls first so that the cauldron state is fresh before dropping.
        Update(acc);

        foreach (var pos in positions)
        {
            var item = acc.Bag[pos];
            if (item is null)
                continue;
            // Empty slots are skipped; the computed profit is only checked and logged here.
            var price = item.getCurrentMaxProfit(acc);

            // The first item with no positive profit ends the whole batch, and the later positions
            // are left untouched.
            if (price <= 0)
                return false;
            acc.Log.writeLog(string.Format(Properties.Resources.werfeItemInHexenkessel, pos), LogWeight.Info, LogSource.Witch);
            // A server error also aborts, so true means every non-empty slot given was dropped.
            if (acc.Send(new CauldronDropCommand(pos)).IsError)
                return false;

            acc.Log.writeLog(string.Format(Properties.Resources.DropCauldron, pos, price), LogWeight.Info, LogSource.Witch);
        }

        return true;
    }

    /// <summary>
    /// Checks if the item is required for the witch
    /// </summary>
    /// <param name="item">The item that is allowed to be checked</param>
    /// <param name="ongoingEvent">The type of the ongoing event</param>
    /// <returns>true if the witches cauldron currently requests an equippable item that can be dropped into the cauldron</returns>
    public bool CanUseItem(Item item, SubEvent ongoingEvent)
    {
        // During the witch sub-event with all roles unlocked, any item whose position value is
        // between 1 and 10 qualifies.
        bool itemsForEveryone = ongoingEvent.HasFlag(SubEvent.Witch) && AllRolesUnlocked;

        // Nothing is required, or a potion is required, so no equippable item qualifies.
        if (RequiredItem == ItemType.None || RequiredItem == ItemType.Potion) return false;

        if (RequiredItem == item.Position || (itemsForEveryone && ((int)item.Position) is > 0 and <= 10))
            return true;

        // On Companion Warrior RequiredItems is the position Weapon, otherwise the position Shield. Shield is to big
        // so companions can just wear a weapon. But the warrior could wear both.
        if (RequiredItem == ItemType.Weapon && item.Position == ItemType.Shield)
            return true;

        return false;
    }
}
