namespace TorleLix.Common;

public enum ItemType {
	Unknown = -1,
	None = 0,
	Weapon = 1,
	Shield = 2,
	Torso = 3,
	Shoes = 4,
	Hand = 5,
	Helmet = 6,
	Belt = 7,
	Amulet = 8,
	Ring = 9,
	Talisman = 10,
	Shard = 11,
	Potion = 12,
	Scrapbook = 13,
	Dungeonkey = 14,
	Gem = 15,
	PetItem = 16,
	QuickSandGlass = 17,
	HeartOfDarkness = 18,
	WheelOfFortuneV2 = 19,
	Mannequin = 20,
	Resource = 99,
	ToiletKey = 100,
	Gral = 101,
	EpicItemBag = 102
}

public static class ItemTypeExtensions
{
    /// <summary>The equipment slot of an item type; null for items that are not worn.</summary>
    public static ItemEquipPos? EquipPosition(this ItemType type) => type switch
    {
        ItemType.Weapon => ItemEquipPos.Weapon,
        ItemType.Shield => ItemEquipPos.Shield,
        ItemType.Torso => ItemEquipPos.Torso,
        ItemType.Shoes => ItemEquipPos.Shoes,
        ItemType.Hand => ItemEquipPos.Hand,
        ItemType.Helmet => ItemEquipPos.Helmet,
        ItemType.Belt => ItemEquipPos.Belt,
        ItemType.Amulet => ItemEquipPos.Amulet,
        ItemType.Ring => ItemEquipPos.Ring,
        ItemType.Talisman => ItemEquipPos.Talisman,
        _ => null
    };
}
