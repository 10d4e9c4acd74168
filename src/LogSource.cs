/*
 * Sources a log entry can come from, numbered implicitly from 0 in declared order, so inserting a
 * member shifts every later value.
 */
namespace TorleLix.Common;

public enum LogSource {
 RequestResponse,
 Core,
 Account,
 Arena,
 Tavern,
 CityGuard,
 Equipment,
 Shop,
 Guild,
 Portal,
 Dungeon,
 Skills,
 Witch,
 WheelOfFurtune,
 Mailbox,
 User,
 Remoting,
 Mushrooms,
 Fortress,
 Underworld,
 Pet,
 Database,
 DiceGame,
 Hellevator,
 Rewards
}
