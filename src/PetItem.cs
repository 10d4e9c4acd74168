/*
 * Wraps a generic item record as a pet item: the type comes from the item's model value, and the
 * acquisition date comes from the armor field, which is then cleared. Element, IsEgg, IsFood and
 * IsNest classify the type, and PetCollection.Fruits counts IsFood items per Element. ToString
 * picks the nest, golden egg, egg or food text, in that order.
 */
using System;
using TorleLix.Common;
using TorleLix.Properties;

// ReSharper disable InconsistentNaming
namespace TorleLix.Common
{
    public sealed class PetItem : Item
    {
        public PetItem(long[] data) : base(data)
        {
            // Armor is read as a Unix time before it is zeroed, so these steps must stay in this
            // order.
            PetItemType = (PetItemType)OrigModel;
            GotItemDate = Armor.TimeReturnUnix2DateUtc();
            Armor = 0;
        }

        public PetItemType PetItemType { get; }

        public DateTime GotItemDate { get; }

        /// <summary>
        /// Golden eggs and nests have no element; any other unlisted type throws, which ToString
        /// also reaches for such types.
        /// </summary>
        public PetClass Element =>
            PetItemType switch
            {
                PetItemType.Shadow or PetItemType.ShadowSpecial or PetItemType.BlackberryOfTheShadow => PetClass.Shadow,
                PetItemType.Light or PetItemType.LightSpecial or PetItemType.LemonOfTheLight => PetClass.Light,
                PetItemType.Earth or PetItemType.EarthSpecial or PetItemType.AppleOfTheEarth => PetClass.Earth,
                PetItemType.Fire or PetItemType.FireSpecial or PetItemType.StrawberryOfTheFire => PetClass.Fire,
                PetItemType.Water or PetItemType.WaterSpecial or PetItemType.PlumOfTheWater => PetClass.Water,
                PetItemType.Golden or PetItemType.Nest => PetClass.None,
                _ => throw new ArgumentOutOfRangeException()
            };

        public bool IsEgg =>
            PetItemType switch
            {
                PetItemType.Shadow or
                    PetItemType.Light or
                    PetItemType.Earth or
                    PetItemType.Fire or
                    PetItemType.Water or
                    PetItemType.ShadowSpecial or
                    PetItemType.LightSpecial or
                    PetItemType.EarthSpecial or
                    PetItemType.FireSpecial or
                    PetItemType.WaterSpecial or
                    PetItemType.Golden => true,
                _ => false
            };

        /// <summary>
        /// Relies on the five fruit types being consecutive in PetItemType, from Blackberry to
        /// Plum.
        /// </summary>
        public bool IsFood => PetItemType is >= PetItemType.BlackberryOfTheShadow and <= PetItemType.PlumOfTheWater;

        public bool IsNest => PetItemType is PetItemType.Nest;

        public override string ToString()
        {
            // Pet #Nr (Element)
            if (IsNest)
            {
                return Resources.ThisIsNest;
            }

            // Golden is checked before IsEgg because its Element is None, which would otherwise
            // produce the None name.
            if (PetItemType == PetItemType.Golden)
            {
                return string.Format(Resources.ThisIsEgg, Resources.PetTypeGolden);
            }

            if (IsEgg)
            {
                return string.Format(Resources.ThisIsEgg, Element.LocalizedName());
            }

            // Reached by every type that is neither a nest nor an egg.
            return string.Format(Resources.ThisIsFood, Element.LocalizedName());
        }
    }
}
