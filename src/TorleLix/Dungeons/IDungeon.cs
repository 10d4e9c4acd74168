using TorleLix.Common;

namespace TorleLix.Dungeons;

/// <summary>
/// What a normal dungeon (Dungeon) and a pet dungeon (PetDungeon) have in common.
/// </summary>
public interface IDungeon
{
    DungeonType Type { get; }
    bool IsUnlocked { get; set; }
    bool Completed { get; }
    bool IsOpen { get; }
    int Progress { get; set; }
    IFighter CurrentMonster { get; }
    DateTime NextFreeAttempt();
    void enterManual();
}
