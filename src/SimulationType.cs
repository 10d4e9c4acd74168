namespace TorleLix.Common;

/// <summary>
/// WinChance and Improvement compare the round counts of both sides; Beta uses their spread
/// (FightConstants.standardDeviation). Simple and FightMechanic are the older names of WinChance
/// and Beta (the old and the new simulation of ArenaFightStrategy).
/// </summary>
public enum SimulationType
{
    WinChance,
    Beta,
    Improvement,
    Simple = WinChance,
    FightMechanic = Beta
}
