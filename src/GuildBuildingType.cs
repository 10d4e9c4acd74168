/*
 * Guild building kinds numbered from 0, with Treasure as the default.
 */
namespace TorleLix.Common;

public enum GuildBuildingType
{
    Treasure,
    Instructor,
    GuildPet
}
