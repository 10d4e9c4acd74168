namespace TorleLix.Common;

/// <summary>Tavern sub-events, sent as bit flags in "tavernspecialsub".</summary>
[Flags]
public enum SubEvent
{
    None = 0,
    LuckyDay = 0x1,
    EpicGamble = 0x2,
    SkipAdventure = 0x4,
    Witch = 0x8,
}
