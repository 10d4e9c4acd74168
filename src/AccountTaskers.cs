/*
 * Groups one tasker per game feature for a single account, so callers reach all of that account's
 * taskers through one object. The constructor builds every tasker from the same Account, and the
 * readonly fields keep that set fixed for the object's lifetime. Nothing here runs the taskers or
 * orders their use.
 */
namespace TorleLix.Common;

public class AccountTaskers
{
    public readonly ArenaTasker Arena;
    public readonly BlacksmithTasker Blacksmith;
    public readonly BottleTasker Bottle;
    public readonly CalendarTasker Calendar;
    public readonly CityguardTasker Cityguard;
    public readonly DiceGameTasker DiceGame;
    public readonly DungeonTasker Dungeon;
    public readonly FortressTasker Fortress;
    public readonly GuildTasker Guild;
    public readonly HellevatorTasker Hellevator;
    public readonly IdleGameTasker IdleGame;
    public readonly ItemTasker Item;
    public readonly MoneySaverTasker MoneySaver;
    public readonly MountTasker Mount;
    public readonly PetTasker Pet;
    public readonly RewardTasker Reward;
    public readonly TavernTasker Tavern;
    public readonly ToiletTasker Toilet;
    public readonly UnderworldTasker Underworld;
    public readonly WebShopTasker WebShop;

    /// <summary>
    /// Each tasker gets the same account reference, so they all read and change shared account
    /// state. The construction order implies no order of use.
    /// </summary>
    public AccountTaskers(Account a)
    {
        Arena = new ArenaTasker(a);
        Blacksmith = new BlacksmithTasker(a);
        Bottle = new BottleTasker(a);
        Calendar = new CalendarTasker(a);
        Cityguard = new CityguardTasker(a);
        DiceGame = new DiceGameTasker(a);
        Dungeon = new DungeonTasker(a);
        Fortress = new FortressTasker(a);
        Guild = new GuildTasker(a);
        Hellevator = new HellevatorTasker(a);
        IdleGame = new IdleGameTasker(a);
        Item = new ItemTasker(a);
        MoneySaver = new MoneySaverTasker(a);
        Mount = new MountTasker(a);
        Pet = new PetTasker(a);
        Reward = new RewardTasker(a);
        Tavern = new TavernTasker(a);
        Toilet = new ToiletTasker(a);
        Underworld = new UnderworldTasker(a);
        WebShop = new WebShopTasker(a);
    }
}
