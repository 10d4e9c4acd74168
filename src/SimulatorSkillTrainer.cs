namespace TorleLix.Common;

/// <summary>
/// Spends gold on attributes. skill_Cost[n] is the gold price of the next point of an attribute
/// of which n points were bought (own save indexes 40-44: strength, dexterity, intelligence,
/// constitution, luck).
/// </summary>
public class SimulatorSkillTrainer(Account acc) : ISkillTrainer
{
    public static readonly double[] skill_Cost =
        Enumerable.Range(0, 10000).Select(n => Math.Floor(5 + 0.25 * Math.Pow(n + 1, 2.2))).ToArray();

    /// <summary>Buys main attribute and constitution points, cheapest first, while the price fits into maxGoldUsage.</summary>
    public void skill(double maxGoldUsage)
    {
        var main = acc.GetClass().MainClassType() switch
        {
            ClassType.Mage => Skilltype.Intelligence,
            ClassType.Scout => Skilltype.Dexterity,
            _ => Skilltype.Strength
        };
        var wanted = new[] { (type: main, index: main switch { Skilltype.Dexterity => 41, Skilltype.Intelligence => 42, _ => 40 }), (type: Skilltype.Endurance, index: 43) };
        while (true)
        {
            var save = acc.LastPlayerSave.Split('/');
            double price(int i) => i < save.Length && long.TryParse(save[i], out var n) && n >= 0 && n < skill_Cost.Length ? skill_Cost[n] : double.MaxValue;
            var next = wanted.MinBy(w => price(w.index));
            var cost = price(next.index);
            if (cost > maxGoldUsage)
                return;
            var resp = acc.Send(new IncreaseAttributeCommand(next.type));
            if (resp.IsError)
            {
                acc.Log.writeLog("Could not buy " + next.type + ": " + resp.ErrorString, LogWeight.Warn, LogSource.Account);
                return;
            }
            maxGoldUsage -= cost;
        }
    }
}
