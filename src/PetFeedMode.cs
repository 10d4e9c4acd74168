/*
 * Pet feeding modes, numbered None 0 through PriorityList 4.
 */
namespace TorleLix.Common;

public enum PetFeedMode
{
    None,
    HighestLevel,
    LowestLevel,
    HighestIndex,
    PriorityList
}
