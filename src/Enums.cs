/*
 * Declares the option and resource types used by the game logic. The two [Flags] enums use
 * power-of-two values so several resources can be combined in one value, for example Wood | Stone
 * is 3. The other enums are single choices, where None or Unknown means nothing is selected.
 */
using System;

namespace TorleLix.Common
{
    [Flags]
    public enum FortressItemType
    {
        None = 0,
        Wood = 1,
        Stone = 2,
        Experience = 4
    }

    [Flags]
    public enum UnderworldItemType
    {
        None = 0,
        Gold = 1,
        Souls = 2,
        ALU = 4
    }

    public enum RollDiceType
    {
        /// <summary>
        /// None is -1 so that Free can take the value 0.
        /// </summary>
        None = -1,
        Free = 0,
        Mushrooms = 1,
        Hourglass = 2
    }

    public enum DruidMaskType
    {
        None = 0,
        Bear = 1,
        Cat = 2
    }

    public enum BardInstrumentType
    {
        None = 0,
        Harp = 1,
        Lute = 2,
        Flute = 3
    }

    public enum CalendarResponseType
    {
        Unknown = 0,
        Gold = 1,
        Mushrooms = 2,
        XP = 3,
        FortressWood = 4,
        FortressStone = 5,
        UnderworldSouls = 6,
        Arcane = 7,
        Runes = 8,
        /// <summary>
        /// No member has the value 9, so casting 9 to this enum gives an unnamed value.
        /// </summary>
        Item = 10,
        Strength = 11,
        Dexterity = 12,
        Intelligence = 13,
        Endurance = 14,
        Luck = 15,
        FruitType1 = 16,
        FruitType2 = 17,
        FruitType3 = 18,
        FruitType4 = 19,
        FruitType5 = 20
    }
}
