namespace TorleLix.Common;

/// <summary>Feature numbers of the "unlockfeature" reply (type/sub type pairs).</summary>
public enum UnlockableFeatureType
{
    Album = 1,
    WheelOfFortune,
    Toilet,
    HolyGrail,
    MirrorShards,
    Underworld,
    Doll,
    Fortress,
    Witch,
    Blacksmith,
    IdleGame,
    MirrorCompleted,
    LegendaryMariaKey,
    LegendaryNiklasKey,
    LegendaryKamilleKey
}

/// <summary>A feature the server offers to unlock, sent back as UnlockFeatureCommand(Type, SubType).</summary>
public sealed record UnlockableFeature(UnlockableFeatureType Type, int SubType);
