namespace TorleLix.Common;

/// <summary>
/// The running expedition, filled by ExpeditionsEvent from expeditionstate, expeditioncrossroad,
/// expeditionmonster and expeditionhalftime.
/// </summary>
public class Expedition
{
    public long HalftimeForBossId { get; set; }
    public List<Reward> Rewards { get; set; } = [];
    public ExpeditionBoss? Boss { get; set; }
    public int CurrentFloor { get; set; }

    /// <summary>Stage of the current floor (expeditionstate field 2): 1 crossroad, 2 travelling,
    /// 3 boss, 4 halftime reward, 5 finished.</summary>
    public int FloorStage { get; set; }

    public ExpeditionThing TargetThing { get; set; }
    public int TargetCurrent { get; set; }
    public int TargetAmount { get; set; }
    public int Heroism { get; set; }
    public DateTime? BusyStart { get; set; }
    public DateTime? BusyUntil { get; set; }
    public List<ExpeditionThing> Items { get; set; } = [];
    public List<ExpeditionEncounter> Encounters { get; set; } = [];

    /// <summary>What the expedition waits for now; null for a stage number not known.</summary>
    public ExpeditionStage? CurrentStage() => FloorStage switch
    {
        1 => new ExpeditionEncounterStage(Encounters),
        2 => new ExpeditionWaitingStage(BusyUntil ?? DateTime.Now),
        3 => new ExpeditionBossStage(Boss),
        4 => new ExpeditionRewardStage(Rewards),
        5 => new ExpeditionFinishedStage(),
        _ => null
    };
}

public abstract record ExpeditionStage;

public sealed record ExpeditionEncounterStage(List<ExpeditionEncounter> Encounters) : ExpeditionStage;

public sealed record ExpeditionRewardStage(List<Reward> Rewards) : ExpeditionStage;

public sealed record ExpeditionBossStage(ExpeditionBoss? Boss) : ExpeditionStage;

public sealed record ExpeditionWaitingStage(DateTime BusyUntil) : ExpeditionStage;

public sealed record ExpeditionFinishedStage : ExpeditionStage;

public class ExpeditionBoss
{
    public long Id { get; set; }
    public int Items { get; set; }
}

public class ExpeditionEncounter
{
    public ExpeditionThing Type { get; set; }
    public int Heroism { get; set; }
}

/// <summary>The localized name of an expedition thing, for log lines.</summary>
public sealed record ExpeditionLocalized(ExpeditionThing Thing)
{
    public override string ToString() => Thing.ToLocalizedString();
}
