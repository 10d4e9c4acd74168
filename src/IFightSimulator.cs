namespace TorleLix.Common;

/// <summary>
/// The closed-form fight model (FightSimulator); Instance is the shared one.
/// </summary>
public interface IFightSimulator
{
    /// <summary>
    /// One instance for the whole program; every caller goes through Instance.
    /// </summary>
    static IFightSimulator Instance { get; } = new FightSimulator();

    double simulate(IFighter pPal, IFighter pFoe, (DSkillJar, DSkillJar) skillBoniPal, (DSkillJar, DSkillJar) skillBoniFoe, SimulationType simType = SimulationType.WinChance, bool decreaseLife = false);

    /// <summary>
    /// FightItemEvaluator reads only the first element of the returned array.
    /// </summary>
    double[] checkItem(IEquippableFighter pal, (IItem @new, IItem old, IItem without) simItems, IFighter[] simFoes, (DSkillJar, DSkillJar) charBoni, (DSkillJar, DSkillJar) foeBoni, Gem? gem = null, ItemType position = ItemType.None, SimulationType simType = SimulationType.WinChance);

    double Compare(IFighter oldAcc, IFighter newAcc, IFighter target, (DSkillJar, DSkillJar) accBoni, (DSkillJar, DSkillJar) targetBoni, SimulationType simType = SimulationType.WinChance);
}
