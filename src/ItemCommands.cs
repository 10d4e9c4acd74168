namespace TorleLix.Common;

public enum BlacksmithCommandType
{
    Disenchant
}

/// <summary>Sent as "Blacksmith" + the action (BlacksmithDisenchant) with the bag slot.</summary>
public sealed record BlacksmithCommand(BlacksmithCommandType Type, BagPosition Pos) : Command(Enum.Parse<CommandTypes>("Blacksmith" + Type), Join(Pos));
/// <summary>Equips the item at Pos on the character (Companion None) or on that companion.</summary>
public sealed record EquipCommand(BagPosition Pos, Item Item, ClassType Companion = default) : Command(CommandTypes.PlayerItemEquip, Join(Pos, Companion));
/// <summary>Moves an item from the given inventory into the bag slot.</summary>
public sealed record PushToInventoryCommand(int Inventory, BagPosition Pos) : Command(CommandTypes.PushToInventory, Join(Inventory, Pos));
public sealed record CauldronDropCommand(BagPosition Pos) : Command(CommandTypes.WitchDropCauldron, Join(Pos));
public sealed record EnchantItemCommand(int Role) : Command(CommandTypes.WitchEnchant, Join(Role));
public sealed record EnchantCompanionItemCommand(int Role, ClassType Companion) : Command(CommandTypes.WitchEnchantCompanion, Join(Role, Companion));
public sealed record WheelOfFortuneCommand(FortunePaymentType Payment) : Command(CommandTypes.WheelOfFortune, Join(Payment));
public sealed record RollDiceCommand(DiceGameType Type, DiceType[] Dice) : Command(CommandTypes.RollDice, Join(Type, Dice));
/// <summary>Shop is the shop's number (3 weapon store, 4 charm store).</summary>
public sealed record BuyItemCommand(int Shop, ShopPosition From, BagPosition To) : Command(CommandTypes.PlayerItemBuy, Join(Shop, From, To));
public sealed record SellItemCommand(int Shop, BagPosition From) : Command(CommandTypes.PlayerItemSell, Join(Shop, From));
