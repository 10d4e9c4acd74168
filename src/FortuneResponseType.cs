/*
 * Fortune outcomes numbered implicitly from Mushrooms 0 to Gold_Small 9; PetItem jumps to 21,
 * leaving 10 to 20 unnamed.
 */
namespace TorleLix.Common;

public enum FortuneResponseType
{
    Mushrooms = 0,
    Wood_Small,
    Experience_Large,
    Stone_Small,
    Gold_Large,
    Surprise,
    Wood_Large,
    Experience_Small,
    Stone_Large,
    Gold_Small,
    PetItem = 21
}
