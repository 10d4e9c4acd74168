/*
 * Extends ICommand with Name, which returns the DungeonType that identifies the command's dungeon.
 */
namespace TorleLix.Common;

public interface EnterBaseDungeonCommand : ICommand
{
    DungeonType Name();
}
