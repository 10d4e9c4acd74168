/*
 * Message kinds with mixed numbering: Normal 0 through FortressDefensePossibleAttack 9, one member
 * at 109, then groups starting at 12 and 20.
 */
namespace TorleLix.Common;

public enum MessageType
{
    Normal,
    Guild,
    GuildFight,
    Unknown,
    Dungeon,
    TowerFight,
    LostFight,
    WonFight,
    FortressFight,
    FortressDefensePossibleAttack,
    FortressDefenseNoPossibleAttack = 109,
    /// <summary>
    /// The explicit 12 restarts implicit counting after 109, so PetDungeon through Underworld get
    /// 13 to 16.
    /// </summary>
    ShadowWorld = 12,
    PetDungeon,
    PetAttack,
    PetDefense,
    Underworld,
    GuildBase = 20,
    GuildDeleted,
    GuildKick = 23,
    GuildInvite = 25,
    LostGuildFight,
    WonGuildFight
}
