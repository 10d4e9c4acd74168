namespace TorleLix.Common;

public sealed record PetGetStatsCommand(int Index) : Command(CommandTypes.PetGetStats, Join(Index));
public sealed record UsePetItemCommand(int FruitType, int PetIndex) : Command(CommandTypes.UsePetItem, Join(FruitType, PetIndex));
public sealed record PetPVPFightCommand(PetClass PetClass, int EnemyId) : Command(CommandTypes.PetPvpFight, Join(PetClass, EnemyId));

/// <summary>Sends the habitat (the pet's element), the dungeon progress and the pet's index.</summary>
public sealed record PetDungeonFightCommand(int Progress, Pet Pet) : Command(CommandTypes.PetDungeonFight, Join(Pet.Element, Progress, Pet.Index))
{
    public PetClass HabitatType => Pet.Element;
}
