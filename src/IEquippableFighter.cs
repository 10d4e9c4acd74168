/*
 * A fighter that can equip items and read them back by slot, be cloned or copied with an optional
 * simulation flag, convert to another class, and report a 64-bit hash.
 */
namespace TorleLix.Common;



public interface IEquippableFighter : IFighter
{
    bool IsSimulation { get; set; }
    IEquippableFighter Clone(bool isSimulation = false);
    void equipItem(IItem pItem, ItemType overridePosition = ItemType.None);
    IItem? getIItem(ItemType position);
    /// <summary>
    /// This overload also takes potion and pet bonus jars, which the shorter overload lacks.
    /// </summary>
    IFighter convertToClass(ClassType ct, DSkillJar PotionBoni, DSkillJar PetBoni, bool pOverride = false, double druidFactor = 1.0);
    IFighter convertToClass(ClassType ct, bool pOverride = false, double druidFactor = 1.0);

    IEquippableFighter Copy(bool isSimulation = false);

    long Get64HashCode();
}
