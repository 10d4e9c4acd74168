/*
 * Two parameterless command records, each passing one fixed command type and an empty string to
 * the Command base.
 */
using TorleLix.Exceptions;

namespace TorleLix.Common {
    public sealed record StartRaidCommand : Command {
        public StartRaidCommand() : base(CommandTypes.GroupRaidDeclare, "") { 
        }
    }
    public sealed record OpenArenaScreenCommand : Command {
        public OpenArenaScreenCommand() : base(CommandTypes.PlayerArenaEnemy, "") {
        }
    }

}
