/*
 * Describes how a pet is obtained and checks whether a given moment and quest location satisfy
 * that description. GetRequirements turns an element and habitat level into a record whose fields
 * each name one condition, with the "None" value meaning that condition is not imposed.
 * AreRequirementsMet then runs one check per field against the supplied DateTime and location,
 * plus checks that read the account (current event, dungeons, ranks, honor, aura). Holiday checks
 * compute Easter Sunday arithmetically from the year, and Pentecost is derived from it, so no
 * calendar table is needed.
 */
using System;
using System.Linq;
using TorleLix;
using TorleLix.Common;

namespace TorleLix.Pets
{
    /// <summary>
    /// Each positional parameter after Acc defaults to None, which every check below treats as "no
    /// constraint", so a record only restricts the fields its creator sets explicitly. Find
    /// defaults to Quest and is not read by AreRequirementsMet, so a level that sets only Find
    /// (such as Water 16) passes every check for any location and time.
    /// </summary>
    public sealed record PetRequirements(
        Account Acc, QuestLocation Location = QuestLocation.None,
        Daytime Daytime = Daytime.None, Weekday Day = Weekday.None,
        Event Evt = Event.None, Season Season = Season.None,
        SpecialDate Special = SpecialDate.None, SpecialSituation Situation = SpecialSituation.None,
        FindLocation Find = FindLocation.Quest)
    {
        /// <summary>
        /// Gets the requirements to get the pet according to pet element and habitat level
        /// </summary>
        /// <param name="a">Account used to access certain properties needed for requirements</param>
        /// <param name="element">The pet element, used to determine the requirements</param>
        /// <param name="habitatLevel">Sets the habitat level of the pet</param>
        /// <returns>An <see cref="PetRequirements"/> object containing what is needed.</returns>
        public static PetRequirements GetRequirements(Account a, PetClass element, int habitatLevel)
        {
            // Matches the element and the level together, and each of the five elements covers
            // levels 1 through 20. Any other pair, such as level 0, level 21, or an element
            // without a region here, falls to the discard arm and yields null, so callers must
            // handle a null result before calling AreRequirementsMet. Passing Daytime.None
            // explicitly is equivalent to omitting it, because that is the parameter's default.
            return (element, habitatLevel) switch
            {
                #region Water Pets
                (PetClass.Water, 1) => new PetRequirements(a, Location: QuestLocation.Magmaron, Daytime: Daytime.Day),
                (PetClass.Water, 2) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.Day),
                (PetClass.Water, 3) => new PetRequirements(a, Location: QuestLocation.EvernightForest, Daytime: Daytime.Night),
                (PetClass.Water, 4) => new PetRequirements(a, Location: QuestLocation.Northrunt, Daytime: Daytime.Day),
                (PetClass.Water, 5) => new PetRequirements(a, Location: QuestLocation.RottenLands, Daytime: Daytime.Day, Day: Weekday.Monday),
                (PetClass.Water, 6) => new PetRequirements(a, Location: QuestLocation.TuskMountain, Daytime: Daytime.Night, Day: Weekday.Tuesday),
                (PetClass.Water, 7) => new PetRequirements(a, Location: QuestLocation.SplitCanyon, Daytime: Daytime.Day, Day: Weekday.Wednesday),
                (PetClass.Water, 8) => new PetRequirements(a, Location: QuestLocation.FloodedCaldwell, Season: Season.Winter, Daytime: Daytime.Day),
                (PetClass.Water, 9) => new PetRequirements(a, Location: QuestLocation.MoldyForest, Daytime: Daytime.Night, Day: Weekday.Thursday),
                (PetClass.Water, 10) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.Day, Day: Weekday.Friday),
                (PetClass.Water, 11) => new PetRequirements(a, Location: QuestLocation.BlackWaterSwamp, Daytime: Daytime.Day, Day: Weekday.Saturday),
                (PetClass.Water, 12) => new PetRequirements(a, Location: QuestLocation.Erogenion, Season: Season.Autumn, Daytime: Daytime.Night),
                (PetClass.Water, 13) => new PetRequirements(a, Location: QuestLocation.SprawlingJungle, Season: Season.Summer, Daytime: Daytime.Day),
                (PetClass.Water, 14) => new PetRequirements(a, Location: QuestLocation.ShadowrockMountain, Daytime: Daytime.Night, Day: Weekday.Sunday),
                (PetClass.Water, 15) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.None, Situation: SpecialSituation.StrongEnoughPets),
                (PetClass.Water, 16) => new PetRequirements(a, Find: FindLocation.CharmStore),
                (PetClass.Water, 17) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.None, Special: SpecialDate.Birthday),
                (PetClass.Water, 18) => new PetRequirements(a, Find: FindLocation.Toilet, Daytime: Daytime.None, Situation: SpecialSituation.Aura20),
                (PetClass.Water, 19) => new PetRequirements(a, Location: QuestLocation.BustedLands, Daytime: Daytime.None, Situation: SpecialSituation.OsterosDone),
                (PetClass.Water, 20) => new PetRequirements(a, Location: QuestLocation.Nevermoor, Daytime: Daytime.None),

                #endregion

                #region Light Pets
                (PetClass.Light, 1) => new PetRequirements(a, Location: QuestLocation.StumbleSteppe, Daytime: Daytime.Day),
                (PetClass.Light, 2) => new PetRequirements(a, Location: QuestLocation.MoldyForest, Daytime: Daytime.Night),
                (PetClass.Light, 3) => new PetRequirements(a, Location: QuestLocation.Erogenion, Daytime: Daytime.Day),
                (PetClass.Light, 4) => new PetRequirements(a, Location: QuestLocation.ShadowrockMountain, Daytime: Daytime.Day),
                (PetClass.Light, 5) => new PetRequirements(a, Location: QuestLocation.SprawlingJungle, Season: Season.Spring, Daytime: Daytime.Night),
                (PetClass.Light, 6) => new PetRequirements(a, Location: QuestLocation.Nevermoor, Daytime: Daytime.Day, Day: Weekday.Saturday),
                (PetClass.Light, 7) => new PetRequirements(a, Location: QuestLocation.SunburnDesert, Season: Season.Summer, Daytime: Daytime.Day),
                (PetClass.Light, 8) => new PetRequirements(a, Location: QuestLocation.FloodedCaldwell, Season: Season.Autumn, Daytime: Daytime.Day),
                (PetClass.Light, 9) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.Night, Day: Weekday.Monday),
                (PetClass.Light, 10) => new PetRequirements(a, Location: QuestLocation.BustedLands, Daytime: Daytime.Day, Day: Weekday.Tuesday),
                (PetClass.Light, 11) => new PetRequirements(a, Location: QuestLocation.TuskMountain, Daytime: Daytime.Day, Day: Weekday.Sunday),
                (PetClass.Light, 12) => new PetRequirements(a, Location: QuestLocation.Northrunt, Daytime: Daytime.Night, Day: Weekday.Wednesday),
                (PetClass.Light, 13) => new PetRequirements(a, Location: QuestLocation.EvernightForest, Daytime: Daytime.Day, Day: Weekday.Thursday),
                (PetClass.Light, 14) => new PetRequirements(a, Location: QuestLocation.BlackWaterSwamp, Daytime: Daytime.Day, Day: Weekday.Friday),
                (PetClass.Light, 15) => new PetRequirements(a, Location: QuestLocation.Erogenion, Daytime: Daytime.None, Situation: SpecialSituation.StrongEnoughGuild),
                (PetClass.Light, 16) => new PetRequirements(a, Location: QuestLocation.Northrunt, Daytime: Daytime.None, Season: Season.ChristmasDecember),
                (PetClass.Light, 17) => new PetRequirements(a, Location: QuestLocation.SplitCanyon, Daytime: Daytime.None, Special: SpecialDate.FirstOfApril),
                (PetClass.Light, 18) => new PetRequirements(a, Location: QuestLocation.Erogenion, Daytime: Daytime.None, Evt: Event.EpicEvent),
                (PetClass.Light, 19) => new PetRequirements(a, Location: QuestLocation.RottenLands, Daytime: Daytime.None, Situation: SpecialSituation.TowerDone),
                (PetClass.Light, 20) => new PetRequirements(a, Location: QuestLocation.PlainsOfOzKorr, Daytime: Daytime.None),
                #endregion

                #region Earth Pets

                (PetClass.Earth, 1) => new PetRequirements(a, Location: QuestLocation.StumbleSteppe, Daytime: Daytime.Day),
                (PetClass.Earth, 2) => new PetRequirements(a, Location: QuestLocation.Gnarogrim, Daytime: Daytime.Night),
                (PetClass.Earth, 3) => new PetRequirements(a, Location: QuestLocation.Erogenion, Daytime: Daytime.Day),
                (PetClass.Earth, 4) => new PetRequirements(a, Location: QuestLocation.BlackForest, Daytime: Daytime.Day),
                (PetClass.Earth, 5) => new PetRequirements(a, Location: QuestLocation.Northrunt, Daytime: Daytime.Night),
                (PetClass.Earth, 6) => new PetRequirements(a, Location: QuestLocation.TuskMountain, Season: Season.Summer, Daytime: Daytime.Day),
                (PetClass.Earth, 7) => new PetRequirements(a, Location: QuestLocation.BlackWaterSwamp, Season: Season.Autumn, Daytime: Daytime.Day),
                (PetClass.Earth, 8) => new PetRequirements(a, Location: QuestLocation.SplitCanyon, Season: Season.Winter, Daytime: Daytime.Day),
                (PetClass.Earth, 9) => new PetRequirements(a, Location: QuestLocation.Magmaron, Season: Season.Spring, Daytime: Daytime.Day),
                (PetClass.Earth, 10) => new PetRequirements(a, Location: QuestLocation.Nevermoor, Daytime: Daytime.Night, Day: Weekday.Sunday),
                (PetClass.Earth, 11) => new PetRequirements(a, Location: QuestLocation.Maerwynn, Daytime: Daytime.Day, Day: Weekday.Monday),
                (PetClass.Earth, 12) => new PetRequirements(a, Location: QuestLocation.BustedLands, Daytime: Daytime.Night, Day: Weekday.Tuesday),
                (PetClass.Earth, 13) => new PetRequirements(a, Location: QuestLocation.EvernightForest, Daytime: Daytime.Day, Day: Weekday.Wednesday),
                (PetClass.Earth, 14) => new PetRequirements(a, Location: QuestLocation.RottenLands, Daytime: Daytime.Day, Day: Weekday.Thursday),
                (PetClass.Earth, 15) => new PetRequirements(a, Location: QuestLocation.Maerwynn, Daytime: Daytime.None, Special: SpecialDate.Eastern),
                (PetClass.Earth, 16) => new PetRequirements(a, Location: QuestLocation.SprawlingJungle, Daytime: Daytime.None, Special: SpecialDate.Pentecost),
                (PetClass.Earth, 17) => new PetRequirements(a, Location: QuestLocation.PlainsOfOzKorr, Daytime: Daytime.None, Evt: Event.GoldEvent),
                (PetClass.Earth, 18) => new PetRequirements(a, Location: QuestLocation.StumbleSteppe, Daytime: Daytime.None, Situation: SpecialSituation.StrongEnoughFortress),
                (PetClass.Earth, 19) => new PetRequirements(a, Find: FindLocation.GemMine, Daytime: Daytime.None, Situation: SpecialSituation.GemMineMax),
                (PetClass.Earth, 20) => new PetRequirements(a, Location: QuestLocation.MoldyForest, Daytime: Daytime.None),
                #endregion

                #region Shadow Pets
                (PetClass.Shadow, 1) => new PetRequirements(a, Location: QuestLocation.Nevermoor, Daytime: Daytime.Day),
                (PetClass.Shadow, 2) => new PetRequirements(a, Location: QuestLocation.Maerwynn, Daytime: Daytime.Night),
                (PetClass.Shadow, 3) => new PetRequirements(a, Location: QuestLocation.SprawlingJungle, Daytime: Daytime.Night),
                (PetClass.Shadow, 4) => new PetRequirements(a, Location: QuestLocation.SplitCanyon, Daytime: Daytime.Night),
                (PetClass.Shadow, 5) => new PetRequirements(a, Location: QuestLocation.BlackForest, Daytime: Daytime.Night, Day: Weekday.Monday),
                (PetClass.Shadow, 6) => new PetRequirements(a, Location: QuestLocation.BlackWaterSwamp, Daytime: Daytime.Night, Situation: SpecialSituation.Midnight),
                (PetClass.Shadow, 7) => new PetRequirements(a, Location: QuestLocation.EvernightForest, Daytime: Daytime.Day, Season: Season.Summer),
                (PetClass.Shadow, 8) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.Day, Season: Season.Winter),
                (PetClass.Shadow, 9) => new PetRequirements(a, Location: QuestLocation.ShadowrockMountain, Daytime: Daytime.Night, Day: Weekday.Friday),
                (PetClass.Shadow, 10) => new PetRequirements(a, Location: QuestLocation.MoldyForest, Daytime: Daytime.Day, Season: Season.Autumn),
                (PetClass.Shadow, 11) => new PetRequirements(a, Location: QuestLocation.FloodedCaldwell, Daytime: Daytime.Night, Day: Weekday.Monday),
                (PetClass.Shadow, 12) => new PetRequirements(a, Location: QuestLocation.TuskMountain, Daytime: Daytime.Night, Day: Weekday.Tuesday),
                (PetClass.Shadow, 13) => new PetRequirements(a, Location: QuestLocation.Erogenion, Daytime: Daytime.Night, Day: Weekday.Wednesday),
                (PetClass.Shadow, 14) => new PetRequirements(a, Location: QuestLocation.StumbleSteppe, Daytime: Daytime.Day, Day: Weekday.Thursday),
                (PetClass.Shadow, 15) => new PetRequirements(a, Location: QuestLocation.BlackForest, Daytime: Daytime.None, Special: SpecialDate.Halloween),
                (PetClass.Shadow, 16) => new PetRequirements(a, Location: QuestLocation.Gnarogrim, Daytime: Daytime.None, Situation: SpecialSituation.StrongEnoughArena),
                (PetClass.Shadow, 17) => new PetRequirements(a, Location: QuestLocation.BustedLands, Daytime: Daytime.None, Evt: Event.ExperienceEvent),
                (PetClass.Shadow, 18) => new PetRequirements(a, Location: QuestLocation.RottenLands, Daytime: Daytime.None, Special: SpecialDate.Friday13),
                (PetClass.Shadow, 19) => new PetRequirements(a, Location: QuestLocation.PlainsOfOzKorr, Daytime: Daytime.None, Situation: SpecialSituation.ShadowDone),
                (PetClass.Shadow, 20) => new PetRequirements(a, Location: QuestLocation.SunburnDesert, Daytime: Daytime.None),
                #endregion

                #region Fire pets
                (PetClass.Fire, 1) => new PetRequirements(a, Location: QuestLocation.Nevermoor, Daytime: Daytime.Day),
                (PetClass.Fire, 2) => new PetRequirements(a, Location: QuestLocation.FloodedCaldwell, Daytime: Daytime.Night),
                (PetClass.Fire, 3) => new PetRequirements(a, Location: QuestLocation.BlackWaterSwamp, Daytime: Daytime.Night),
                (PetClass.Fire, 4) => new PetRequirements(a, Location: QuestLocation.TuskMountain, Daytime: Daytime.Day),
                (PetClass.Fire, 5) => new PetRequirements(a, Location: QuestLocation.BustedLands, Daytime: Daytime.Night, Day: Weekday.Tuesday),
                (PetClass.Fire, 6) => new PetRequirements(a, Location: QuestLocation.MoldyForest, Daytime: Daytime.Night, Season: Season.Autumn),
                (PetClass.Fire, 7) => new PetRequirements(a, Location: QuestLocation.SplitCanyon, Daytime: Daytime.Day, Day: Weekday.Monday),
                (PetClass.Fire, 8) => new PetRequirements(a, Location: QuestLocation.SunburnDesert, Daytime: Daytime.Day, Season: Season.Spring),
                (PetClass.Fire, 9) => new PetRequirements(a, Location: QuestLocation.PlainsOfOzKorr, Daytime: Daytime.Day, Season: Season.Winter),
                (PetClass.Fire, 10) => new PetRequirements(a, Location: QuestLocation.SprawlingJungle, Daytime: Daytime.Night, Day: Weekday.Wednesday),
                (PetClass.Fire, 11) => new PetRequirements(a, Location: QuestLocation.StumbleSteppe, Daytime: Daytime.Day, Day: Weekday.Thursday),
                (PetClass.Fire, 12) => new PetRequirements(a, Location: QuestLocation.BlackForest, Daytime: Daytime.Day, Season: Season.Summer),
                (PetClass.Fire, 13) => new PetRequirements(a, Location: QuestLocation.Magmaron, Daytime: Daytime.Day, Day: Weekday.Friday),
                (PetClass.Fire, 14) => new PetRequirements(a, Location: QuestLocation.EvernightForest, Daytime: Daytime.Night, Day: Weekday.Saturday),
                (PetClass.Fire, 15) => new PetRequirements(a, Find: FindLocation.WeaponStore, Daytime: Daytime.None),
                (PetClass.Fire, 16) => new PetRequirements(a, Location: QuestLocation.Maerwynn, Daytime: Daytime.None, Evt: Event.MushroomEvent),
                (PetClass.Fire, 17) => new PetRequirements(a, Location: QuestLocation.FloodedCaldwell, Daytime: Daytime.None, Special: SpecialDate.ValentinesDay),
                (PetClass.Fire, 18) => new PetRequirements(a, Location: QuestLocation.EvernightForest, Daytime: Daytime.None, Special: SpecialDate.SilvesterOrNewYear),
                (PetClass.Fire, 19) => new PetRequirements(a, Location: QuestLocation.Gnarogrim, Daytime: Daytime.None, Situation: SpecialSituation.FinishedDungeonPortal),
                (PetClass.Fire, 20) => new PetRequirements(a, Location: QuestLocation.SkullIsland, Daytime: Daytime.None),
                #endregion

                _ => null
            };
        }

        /// <summary>
        /// Returns true for any situation not listed, including None. Midnight holds only during
        /// hour 0 (00:00 to 00:59), and Shadow 6 pairs it with Night, which hour 0 also satisfies.
        /// GemMineMax requires the gem mine to be at exactly level 25. StrongEnoughArena passes on
        /// either a rank of 1000 or better or at least 50000 honor, so a low-ranked player with
        /// enough honor still qualifies.
        /// </summary>
        private bool SituationMet(DateTime dT)
        => Situation switch
        {
            SpecialSituation.Aura20 => HasAura20(),
            SpecialSituation.FinishedDungeonPortal => HasFinishedDungeon(DungeonType.Portal),
            SpecialSituation.GemMineMax => Acc.Fortress.Buildings[FortressBuildingType.GemMine].Level == 25,
            SpecialSituation.OsterosDone => HasFinishedDungeon(DungeonType.Osteros),
            SpecialSituation.ShadowDone => HadFinishedShadowDungeons(),
            SpecialSituation.StrongEnoughArena => Acc.Rank <= 1000 || Acc.Honor >= 50000,
            SpecialSituation.StrongEnoughFortress => HasPlayerStrongEnoughFortress(),
            SpecialSituation.StrongEnoughGuild => IsGuildStrongEnough(),
            SpecialSituation.StrongEnoughPets => HasPlayerStrongEnoughPets(),
            SpecialSituation.TowerDone => HasFinishedDungeon(DungeonType.Tower),
            SpecialSituation.Midnight => dT.Hour < 1,
            _ => true
        };

        /// <summary>
        /// Fixed holidays compare only the month and day of dT, so the year and time of day never
        /// matter. Friday13 needs both the weekday and the day number to match. Movable feasts and
        /// the birthday window are delegated to helpers that build the reference date from dT's own
        /// year. Any value not listed, including None, counts as met.
        /// </summary>
        private bool DateMet(DateTime dT)
        => Special switch
        {
            SpecialDate.Eastern => IsEaster(dT),
            SpecialDate.FirstOfApril => (dT.Month == 4 && dT.Day == 1),
            SpecialDate.Friday13 => dT.DayOfWeek == DayOfWeek.Friday && dT.Day == 13,
            SpecialDate.Halloween => dT.Month == 10 && dT.Day == 31,
            SpecialDate.Pentecost => IsPentecost(dT),
            SpecialDate.SilvesterOrNewYear => (dT.Month == 12 && dT.Day == 31) || (dT.Month == 1 && dT.Day == 1),
            SpecialDate.ValentinesDay => (dT.Day == 14 && dT.Month == 2),
            SpecialDate.Birthday => IsBirthdayEvent(dT),
            _ => true
        };

        /// <summary>
        /// Defines a two-day window, Saturday and Sunday, anchored on the first Saturday on or
        /// after June 21 of dT's year.
        /// </summary>
        public static bool IsBirthdayEvent(DateTime dT)
        {
            // The anchor is built in dT's year, so a date in any year is compared against that
            // same year's window.
            var now = new DateTime(dT.Year, 06, 21);

            // adjust now to the next 'dayOfWeek' (saturday).
            now = now.AddDays(6 - (int)now.DayOfWeek);

            // Both sides are reduced to .Date, so any time on the Saturday or the following Sunday
            // matches. For example, if June 21 falls on a Wednesday (DayOfWeek 3), the code adds 3
            // days to reach Saturday June 24, and June 24 and 25 return true. If June 21 is itself
            // a Saturday, 6 minus 6 adds nothing.
            if (dT.Date == now.Date || dT.Date == now.AddDays(1).Date)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Covers four days around Easter Sunday, from two days before through the day after, using
        /// the Sunday computed for dT's year.
        /// </summary>
        public static bool IsEaster(DateTime dT)
        {
            var easterDay = GetEasterSunday(dT.Year);

            // Check if the date falls within the interval
            double daysDiff = (dT.Date - easterDay.Date).TotalDays;
            // Because the difference is taken between two .Date values, it is a whole number of
            // days. A value of -2 is the Friday and 1 is the Monday, and a time of day inside
            // those dates does not change the result.
            return daysDiff >= -2 && daysDiff <= 1;
        }

        /// <summary>
        /// Pentecost Sunday is placed 49 days (seven weeks) after Easter Sunday, and the window
        /// accepts the Saturday before it through the Monday after it, three days in all.
        /// </summary>
        public static bool IsPentecost(DateTime dT)
        {
            var pentecostSunday = GetEasterSunday(dT.Year).AddDays(49);

            // Check if the date falls within the interval
            double daysDiff = (dT.Date - pentecostSunday.Date).TotalDays;
            // The offset runs from -1 to 1 days relative to that Sunday, so the comparison behaves
            // like the Easter window but is narrower.
            return daysDiff >= -1 && daysDiff <= 1;
        }

        /// <summary>
        /// Computes the month and day of Easter Sunday using integer arithmetic only. Every
        /// division here truncates, and the formula relies on that truncation.
        /// </summary>
        private static DateTime GetEasterSunday(int year)
        {
            // Gives the year's position in a 19-year cycle, a value from 0 to 18.
            var a = year % 19;
            // Gives the century number, for example 20 for any year from 2000 to 2099.
            var b = year / 100;
            // Combines century corrections with 19 times a into a value from 0 to 29.
            var c = (b - (b / 4) - ((8 * b + 13) / 25) + 19 * a + 15) % 30;
            // Changes c only when c is 28 or 29, because otherwise c/28 is 0. A c of 29 becomes
            // 28. A c of 28 stays 28 when a is 10 or less, since (21-a)/11 is 1, and becomes 27
            // when a is 11 or more.
            var d = c - (c /28 * (1-(c / 28* (29 / (c + 1))) * ((21 - a) / 11)));
            // Subtracts a weekday term from 0 to 6 and adds 28, which gives a day count counted
            // from March 1. Values above 31 spill into April.
            var e = (d - ((year + (year / 4) + d + 2 - b + (b / 4)) % 7)) + 28;
            // The month starts as March (3) and moves to April only in the branch below.
            var f = 3;
            // For example, an e of 31 gives March 31, while an e of 51 becomes month 4, day 20,
            // which is April 20.
            if (e > 31)
            {
                f += 1;
                e -= 31;
            }
            // The DateTime constructor receives the computed month and day, and the result carries
            // a time of midnight.
            return new DateTime(year, f, e);
        }

        /// <summary>
        /// Maps the four seasons to fixed three-month blocks by month number. Winter is December,
        /// January and February of the same calendar year, so both January and December of year N
        /// count as winter. ChristmasDecember holds for every day of December, not just the
        /// holiday.
        /// </summary>
        private bool SeasonMet(DateTime dT)
        => Season switch
        {
            Season.ChristmasDecember => dT.Month == 12,
            Season.Autumn => dT.Month is 9 or 10 or 11,
            Season.Summer => dT.Month is 6 or 7 or 8,
            Season.Spring => dT.Month is 3 or 4 or 5,
            Season.Winter => dT.Month is 1 or 2 or 12,
            _ => true
        };

        /// <summary>
        /// None is tested first, so it passes whatever number it has. For every other value, the
        /// check compares raw integers, so it matches only if Weekday's numeric values line up with
        /// System.DayOfWeek, where Sunday is 0 and Saturday is 6.
        /// </summary>
        private bool WeekDayMet(DateTime dT)
        => Day == Weekday.None || (int)dT.DayOfWeek == (int)Day;

        /// <summary>
        /// Reads the account's current event rather than the supplied date, so the result can
        /// change between calls without dT changing. Each listed event passes only when the account
        /// reports that same event. Any other value, including None, passes.
        /// </summary>
        private bool EventMet()
        => Evt switch
        {
            Event.EpicEvent => Acc.Event == Event.EpicEvent,
            Event.GoldEvent => Acc.Event == Event.GoldEvent,
            Event.MushroomEvent => Acc.Event == Event.MushroomEvent,
            Event.ExperienceEvent => Acc.Event == Event.ExperienceEvent,
            _ => true
        };

        /// <summary>
        /// Day covers hours 6 through 17 (06:00 to 17:59) and Night covers hours 18 through 23 and
        /// 0 through 5. Together they span all 24 hours without overlap, so a timed requirement
        /// holds in exactly one of the two.
        /// </summary>
        private bool DayTimeMet(DateTime dT)
        => Daytime switch
        {
            Daytime.Day => dT.Hour is >= 6 and <= 17,
            Daytime.Night => dT.Hour >= 18 || dT.Hour <= 5,
            _ => true
        };

        /// <summary>
        /// A requirement with no location, which includes the Find-only levels, accepts whatever
        /// location the caller passes.
        /// </summary>
        private bool LocationMet(QuestLocation loc)
            => Location == QuestLocation.None || Location == loc;

        /// <summary>
        /// Every condition must hold, and the &amp;&amp; chain stops at the first failure, starting
        /// with location. The same dT goes to every date check, so the caller's choice of local or
        /// UTC time decides which hour, weekday and day are tested.
        /// </summary>
        public bool AreRequirementsMet(DateTime dT, QuestLocation loc)
        => LocationMet(loc) && DayTimeMet(dT) && EventMet() && WeekDayMet(dT) && SeasonMet(dT) && DateMet(dT) && SituationMet(dT);        

        /// <summary>
        /// Requires the account to have a guild, and then accepts either a guild rank of 100 or
        /// better or guild honor of at least 2500.
        /// </summary>
        private bool IsGuildStrongEnough()
        {
            var g = Acc.Guild;
            // The null test comes first, so a player without a guild gets false instead of a
            // member access on null.
            return g is not null && (g.Rank <= 100  || g.Honor >= 2500);
        }

        /// <summary>
        /// Passes when the pet collection's rank is 100 or better or its honor is at least 4000, so
        /// meeting either threshold is enough.
        /// </summary>
        private bool HasPlayerStrongEnoughPets()
        => (Acc.PetCollection.Rank <= 100 || Acc.PetCollection.Honor >= 4000);

        /// <summary>
        /// Uses the same rank limit of 100 as the guild check and an honor threshold of 2500, both
        /// read from the fortress rather than the player.
        /// </summary>
        private bool HasPlayerStrongEnoughFortress()
        => Acc.Fortress.Rank <= 100 || Acc.Fortress.Honor >= 2500;

        /// <summary>
        /// Inclusive threshold, so an aura of exactly 20 counts.
        /// </summary>
        private bool HasAura20()
        => Acc.Aura >= 20;

        /// <summary>
        /// A null entry from the dungeon collection yields false through the null-conditional
        /// access and ?? operator, so a dungeon without an entry is treated as not completed.
        /// </summary>
        private bool HasFinishedDungeon(DungeonType dt)
        => Acc.DungeonCollection[dt]?.Completed ?? false;

        /// <summary>
        /// Holds only when every shadow dungeon in the list below is completed, so adding a shadow
        /// dungeon type requires extending this array.
        /// </summary>
        private bool HadFinishedShadowDungeons()
        {
            // The array is rebuilt on each call and holds 13 entries, each checked through the
            // same lookup as the other dungeon situations.
            DungeonType[] shadowDungeonTypes =
            {
                DungeonType.Shadow_Black_Skull_Fortress,
                DungeonType.Shadow_Circus_of_Horror,
                DungeonType.Shadow_Cutthroat_Grotto,
                DungeonType.Shadow_Desecrated_Catacombs,
                DungeonType.Shadow_Emerald_Scale_Altar,
                DungeonType.Shadow_Frost_Blood_Temple,
                DungeonType.Shadow_Hell,
                DungeonType.Shadow_Magma_Stream,
                DungeonType.Shadow_Mines_of_Gloria,
                DungeonType.Shadow_Pyramids_of_Madness,
                DungeonType.Shadow_Ruins_of_Gnark,
                DungeonType.Shadow_The_13th_Floor,
                DungeonType.Shadow_Toxic_Tree
            };

            // All stops at the first unfinished dungeon and returns false. The method group passes
            // each array element to HasFinishedDungeon, so a missing entry counts as unfinished.
            return shadowDungeonTypes.All(HasFinishedDungeon);
        }
    }
}
