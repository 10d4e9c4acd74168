/*
 * Translates dungeon enum values to and from the one-based numbers the game uses for each dungeon.
 * Two tables hold zero-based indexes, one for light dungeons and one for shadow dungeons.
 * GetSideType picks the table by membership. GetGameId looks the value up and adds one, and
 * FromGameId subtracts one and searches the chosen table. The indexes have gaps: the light table
 * has no 17, and the shadow table has no 30 or 31.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public static class DungeonTypeExtensions
{
    /// <summary>
    /// Zero-based index for each light dungeon. The key set also decides which values GetSideType
    /// treats as light. Nordic sits at 18, leaving 17 empty, so light game id 18 maps back to None.
    /// </summary>
    private static readonly Dictionary<DungeonType, int> LightDungeonIDs = new()
    {
        { DungeonType.Desecrated_Catacombs, 0 },
        { DungeonType.Mines_of_Gloria, 1 },
        { DungeonType.Ruins_of_Gnark, 2 },
        { DungeonType.Cutthroat_Grotto, 3 },
        { DungeonType.Emerald_Scale_Altar, 4 },
        { DungeonType.Toxic_Tree, 5 },
        { DungeonType.Magma_Stream, 6 },
        { DungeonType.Frost_Blood_Temple, 7 },
        { DungeonType.Pyramids_of_Madness, 8 },
        { DungeonType.Black_Skull_Fortress, 9 },
        { DungeonType.Circus_of_Horror, 10 },
        { DungeonType.Hell, 11 },
        { DungeonType.The_13th_Floor, 12 },
        { DungeonType.Osteros, 13 },
        { DungeonType.Tower, 14 },
        { DungeonType.Time_Honored_School_of_Magic, 15 },
        { DungeonType.Hemorridor, 16 },
        { DungeonType.Nordic, 18 },
        { DungeonType.Mount_Olympus, 19 },
        { DungeonType.Tavern_of_the_Dark_Doppelgangers, 20 },
        { DungeonType.Dragons_Hoard, 21 },
        { DungeonType.House_of_Horrors, 22 },
        { DungeonType.The_3rd_League_of_Superheroes, 23 },
        { DungeonType.Dojo_of_Childhood_Heroes, 24 },
        { DungeonType.Monster_Grotto, 25 },
        { DungeonType.City_Of_Intrigues, 26 },
        { DungeonType.School_Of_Magic_Express, 27 },
        { DungeonType.Ash_Mountain, 28 },
        { DungeonType.Playa_HQ, 29 },
        { DungeonType.Training_Camp, 30 },
        { DungeonType.Sandstorm, 31 },
        { DungeonType.Arcade_of_the_Old_Pixel_Icons, 32 },
        { DungeonType.The_Server_Room, 33 },
        { DungeonType.Workshop_of_the_Hunters_of_the_Undead, 34 },
        { DungeonType.Retro_TV_Legends, 35 },
        { DungeonType.The_Meeting_Room, 36 }
    };

    /// <summary>
    /// Shadow counterparts share their light dungeon's index. Twister takes 14,
    /// Continuous_Loop_of_Idols takes 17, and 30 and 31 have no shadow entry.
    /// </summary>
    private static readonly Dictionary<DungeonType, int> ShadowDungeonIDs = new()
    {
        { DungeonType.Shadow_Desecrated_Catacombs, 0 },
        { DungeonType.Shadow_Mines_of_Gloria, 1 },
        { DungeonType.Shadow_Ruins_of_Gnark, 2 },
        { DungeonType.Shadow_Cutthroat_Grotto, 3 },
        { DungeonType.Shadow_Emerald_Scale_Altar, 4 },
        { DungeonType.Shadow_Toxic_Tree, 5 },
        { DungeonType.Shadow_Magma_Stream, 6 },
        { DungeonType.Shadow_Frost_Blood_Temple, 7 },
        { DungeonType.Shadow_Pyramids_of_Madness, 8 },
        { DungeonType.Shadow_Black_Skull_Fortress, 9 },
        { DungeonType.Shadow_Circus_of_Horror, 10 },
        { DungeonType.Shadow_Hell, 11 },
        { DungeonType.Shadow_The_13th_Floor, 12 },
        { DungeonType.Shadow_Osteros, 13 },
        { DungeonType.Twister, 14 },
        { DungeonType.Shadow_Time_Honored_School_of_Magic, 15 },
        { DungeonType.Shadow_Hemorridor, 16 },
        { DungeonType.Continuous_Loop_of_Idols, 17 },
        { DungeonType.Shadow_Nordic, 18 },
        { DungeonType.Shadow_Mount_Olympus, 19 },
        { DungeonType.Shadow_Tavern_of_the_Dark_Doppelgangers, 20 },
        { DungeonType.Shadow_Dragons_Hoard, 21 },
        { DungeonType.Shadow_House_of_Horrors, 22 },
        { DungeonType.Shadow_The_3rd_League_of_Superheroes, 23 },
        { DungeonType.Shadow_Dojo_of_Childhood_Heroes, 24 },
        { DungeonType.Shadow_Monster_Grotto, 25 },
        { DungeonType.Shadow_City_Of_Intrigues, 26 },
        { DungeonType.Shadow_School_Of_Magic_Express, 27 },
        { DungeonType.Shadow_Ash_Mountain, 28 },
        { DungeonType.Shadow_Playa_HQ, 29 },
        { DungeonType.Shadow_Arcade_of_the_Old_Pixel_Icons, 32 },
        { DungeonType.Shadow_The_Server_Room, 33 },
        { DungeonType.Shadow_Workshop_of_the_Hunters_of_the_Undead, 34 },
        { DungeonType.Shadow_Retro_TV_Legends, 35 },
        { DungeonType.Shadow_The_Meeting_Room, 36 }
    };

    /// <summary>
    /// Relies on enum declaration order: every value declared between PetShadow and PetWater,
    /// inclusive, counts. Pet values appear in neither table, so GetSideType gives None for them.
    /// </summary>
    public static bool IsPetDungeon(this DungeonType dungeonType) => dungeonType is >= DungeonType.PetShadow and <= DungeonType.PetWater;

    public static int GetGameId(this DungeonType type)
    {
        // Twister returns 15 without the side lookup, the same result as its shadow index 14 plus
        // one.
        if (type is DungeonType.Twister) return 15;

        // A value that is in neither table gets side None and throws NotImplementedException here,
        // so callers must not pass None or pet dungeons.
        var dict = type.GetSideType() switch
        {
            DungeonSideType.Shadow => ShadowDungeonIDs,
            DungeonSideType.Light => LightDungeonIDs,
            DungeonSideType.None => throw new NotImplementedException()
        };

        if (!dict.TryGetValue(type, out var id))
            throw new ArgumentOutOfRangeException(nameof(type), type, null);

        // Stored indexes are zero-based; for example, Hell's 11 becomes game id 12.
        return id + 1;
    }

    public static DungeonType FromGameId(int gameIdx, DungeonSideType sideType)
    {
        var dict = sideType switch
        {
            DungeonSideType.Shadow => ShadowDungeonIDs,
            DungeonSideType.Light => LightDungeonIDs,
            DungeonSideType.None => throw new ArgumentOutOfRangeException(nameof(sideType), sideType, null)
        };

        // Linear search over the table, where an id with no entry yields None instead of throwing.
        // For example, FromGameId(12, Light) looks for 11 and returns Hell, while FromGameId(31,
        // Shadow) looks for 30 and returns None.
        return dict.Where(a => a.Value == gameIdx - 1).Select(a => a.Key).FirstOrDefault(DungeonType.None);
    }

    public static DungeonSideType GetSideType(this DungeonType type)
    {
        if (type is DungeonType.None) return DungeonSideType.None;

        // Light is checked first, so a value listed in both tables would count as light, and a
        // value in neither is None.
        return LightDungeonIDs.ContainsKey(type) ? DungeonSideType.Light : ShadowDungeonIDs.ContainsKey(type) ? DungeonSideType.Shadow : DungeonSideType.None;
    }
}
