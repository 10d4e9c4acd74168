using TorleLix.Exceptions;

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
