namespace TorleLix.Common;

// The conditions under which a pet can be found (PetRequirements).

public enum Daytime { None, Day, Night }

/// <summary>Numbered like System.DayOfWeek, which PetRequirements compares against.</summary>
public enum Weekday { None = -1, Sunday = 0, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

public enum Season { None, Spring, Summer, Autumn, Winter, ChristmasDecember }

public enum SpecialDate { None, Eastern, FirstOfApril, Friday13, Halloween, Pentecost, SilvesterOrNewYear, ValentinesDay, Birthday }

public enum SpecialSituation
{
    None, Aura20, FinishedDungeonPortal, GemMineMax, OsterosDone, ShadowDone, StrongEnoughArena,
    StrongEnoughFortress, StrongEnoughGuild, StrongEnoughPets, TowerDone, Midnight
}

public enum FindLocation { Quest, CharmStore, Toilet, GemMine, WeaponStore }
