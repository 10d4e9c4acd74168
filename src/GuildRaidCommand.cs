using TorleLix.Classes;
using TorleLix.Exceptions;
using TorleLix.Extensions;

namespace TorleLix.Common {
    /// <summary>
    /// Both commands send an empty argument string.
    /// </summary>
    public sealed record StartRaidCommnd : Command {
        public StartRaidCommnd() : base(CommandTypes.GroupRaidDeclare, "") { 
        }
    }
    public sealed record OpenArenaScreenCommnd : Command {
        public OpenArenaScreenCommnd() : base(CommandTypes.PlayerArenaEnemy, "") {
        }
    }

}
