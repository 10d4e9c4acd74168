/*
 * Models the weapon shop, number 3, which can buy a mannequin. The purchase needs the setting
 * enabled, a free bag slot and enough gold; otherwise it warns or hands the purchase to the money
 * saver.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class WeaponStore(Account acc) : Shop(acc)
{
    public WeaponStore(Account acc, List<string> data) : this(acc) => UpdateShopData(data);

    public override int ShopNumber => 3;

    public void BuyMannequin()
    {
        if (!Settings.BuyMannequin) return;
        (ShopPosition shopPos, Item item) = GetItems(ItemType.Mannequin).FirstOrDefault();
        if (item is null) return;
        if (Bag.MakeFreeSlot() == null)
        {
            Warn(Resources.inventarVollMannequin);
            return;
        }

        double price = item.SellPrice;
        if (acc.EffectiveGold < price)
        {
            // BuyMannequin itself is passed so that the saver can rerun every check once the gold
            // is saved.
            acc.Taskers.MoneySaver.saveMoney(price, BuyMannequin, acc, "Mannequin",
                string.Format(Resources.SaveMoneyBuyMannequin, price));
            return;
        }

        // A null result from Buy ends the method silently; otherwise the returned bag position is
        // used to equip the bought item.
        if (Buy(shopPos) is not { } bagPos)
        {
            return;
        }

        Info(Resources.MannequinBought);
        acc.Send(new EquipCommand(bagPos, item, default));
    }

    public override string ToString() => Resources.Waffenladen;
}
