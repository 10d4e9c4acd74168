/*
 * Mutable value type pairing a dungeon's unlocked flag with its integer progress.
 */
namespace TorleLix.Common;

public struct DungeonData
{
    public bool Unlocked
    {
        get;
        set;
    }


    public int Progress
    {
        get;
        set;
    }
}
