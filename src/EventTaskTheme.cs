/*
 * Event task themes with explicit codes 2 to 18 and Unknown set far apart at 245; no member is 0,
 * so a default-initialized value matches none of them.
 */
namespace TorleLix.Common;

public enum EventTaskTheme
{
    Gambler = 2,
    RankClimber = 3,
    ShoppingSpree = 4,
    TimeSkipper = 5,
    RuffianReset = 6,
    PartTimeNudist = 7,
    Scrimper = 8,
    Scholar = 9,
    Maximizer = 10,
    UnderworldFigure = 11,
    EggHunt = 12,
    SummerCollectifun = 13,
    Walpurgis = 14,
    PetTrainer = 15,
    FortressMaster = 16,
    LegendaryDungeon = 17,
    Hellevator = 18,
    Unknown = 245,
}
