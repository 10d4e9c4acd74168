// STUB: declaration only, to be filled
namespace TorleLix.Common;

public class Expedition { }
public class ExpeditionEncounterStage { }
public class ExpeditionRewardStage { }
public class ExpeditionWaitingStage { }
