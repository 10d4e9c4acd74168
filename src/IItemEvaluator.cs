namespace TorleLix.Common;

/// <summary>
/// Judges items and gems for a fighter with the fight model (FightSimulator.checkItem and
/// Compare): the fighter with the item against its simulator enemies, or against itself when it
/// has none.
/// </summary>
public interface IItemEvaluator
{
    static IItemEvaluator Instance { get; } = new FightItemEvaluator();

    /// <summary>
    /// Gain in percent of item over what the fighter wears in its slot (100 when the slot is
    /// empty). With quick the fighter is only measured against itself.
    /// </summary>
    double CheckItemBoost(EquippableFighter fighter, Item item, ItemType position = ItemType.None, bool quick = false);

    /// <summary>
    /// True when the fighter does better with item than with equipped (always when nothing is
    /// equipped).
    /// </summary>
    bool IsUsefulFor(EquippableFighter fighter, Item item, Item? equipped);

    /// <summary>
    /// Gain as a fraction (0.1 = 10 %) of putting gem into the socket of the equipped item.
    /// </summary>
    double CheckGemBoost(EquippableFighter fighter, Item equipped, Gem gem);
}

internal sealed class FightItemEvaluator : IItemEvaluator
{
    private static IFightSimulator Sim => IFightSimulator.Instance;

    private static (DSkillJar, DSkillJar) Boni(EquippableFighter f) =>
        f is Player p ? p.getSkillBoni() : (DSkillJar.Empty, DSkillJar.Empty);

    private static IFighter[] Foes(EquippableFighter f, bool quick) =>
        quick || f.SimulatorEnemies.Length == 0 ? [f] : f.SimulatorEnemies.Take(4).ToArray();

    public double CheckItemBoost(EquippableFighter fighter, Item item, ItemType position = ItemType.None, bool quick = false)
    {
        var old = fighter.getItem(position != ItemType.None ? position : item.Position);
        var boni = Boni(fighter);
        return Sim.checkItem(fighter, (item, old, old), Foes(fighter, quick), boni, boni, null, position)[0] * 100;
    }

    public bool IsUsefulFor(EquippableFighter fighter, Item item, Item? equipped)
    {
        if (equipped == null)
            return true;
        var with = fighter.Copy(true);
        with.equipItem(item, equipped.Position);
        var boni = Boni(fighter);
        return Sim.Compare(fighter, with, fighter, boni, boni) > 0;
    }

    public double CheckGemBoost(EquippableFighter fighter, Item equipped, Gem gem)
    {
        var withGem = equipped.Clone();
        withGem.changeGem(gem);
        var boni = Boni(fighter);
        return Sim.checkItem(fighter, (withGem, equipped, equipped), Foes(fighter, false), boni, boni, null, equipped.Position)[0];
    }
}
