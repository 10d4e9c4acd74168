/*
 * Command record whose only payload is an integer building number.
 */
namespace TorleLix.Common
{
    public sealed record ImproveGuildCommand(int Building) : Command();
}
