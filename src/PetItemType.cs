/*
 * Pet item codes in groups: five classes at 1 to 5 in PetClass order, special versions at 11 to
 * 15, Golden 21, Nest 22 and five fruits at 31 to 35.
 */
namespace TorleLix.Common;

public enum PetItemType
{
    Shadow = 1,
    Light,
    Earth,
    Fire,
    Water,
    ShadowSpecial = 11,
    LightSpecial,
    EarthSpecial,
    FireSpecial,
    WaterSpecial,
    Golden = 21,
    Nest = 22,
    BlackberryOfTheShadow = 31,
    LemonOfTheLight,
    AppleOfTheEarth,
    StrawberryOfTheFire,
    PlumOfTheWater,
}
