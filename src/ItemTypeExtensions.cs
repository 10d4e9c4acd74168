namespace TorleLix.Common;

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
