/*
 * Plain data holding one damage amount, its element, and a resistance value per element.
 */
namespace TorleLix.Common
{
    public class MonsterRunes
    {
        public int Damage;
        public Element DamageType;
        public EnumMap<Element, int> Resistences = new EnumMap<Element, int>();
    }
}
