/*
 * Gives item-handling taskers shorthand access to the account's companions, bag and stores, each
 * read again from RefAccount on every access.
 */
namespace TorleLix.Common;

public abstract class ItemTaskerBase(Account a) : Tasker(a)
{
    protected Companion CompanionWarrior => RefAccount.CompanionWarrior;
    protected Companion CompanionScout => RefAccount.CompanionScout;
    protected Companion CompanionMage => RefAccount.CompanionMage;
    protected Bag Bag => RefAccount.Bag;
    protected CharmStore CharmStore => RefAccount.CharmStore;
    protected WeaponStore WeaponStore => RefAccount.WeaponStore;
}
