/*
 * Command record whose only payload is a bag position.
 */
namespace TorleLix.Common
{
    public sealed record HatchPetItemCommand(BagPosition Pos) : Command();
}
