namespace TorleLix.Common;

using System;


[Flags()]
public enum Event : int {
    None = 0,
    ExperienceEvent = 1,
    EpicEvent = 2,
    GoldEvent = 4,
    MushroomEvent = 8,
    Beerfest = 16
}
