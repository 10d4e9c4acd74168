namespace TorleLix.Dungeons;

/// <summary>
/// What a normal dungeon (Dungeon) and a pet dungeon (PetDungeon) have in common.
/// </summary>
public interface IDungeon;
