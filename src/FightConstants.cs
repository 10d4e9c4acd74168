namespace TorleLix.Common;

/// <summary>
/// Numbers behind FightSimulator's round model. Each side's hits grow by RAGE_BONUS per round, so
/// GetRoundDamageFactor(n) is the damage of n hits in units of the first hit. standardDeviation
/// [block slice, crit chance / 5, crit modifier slice, mean rounds - 1] holds the spread of the
/// round count: it is computed once, on first use, by simulating the random blocks and crits of
/// many fights (block 0/25/40 %, crit chance 0..50 %, crit modifier 1 or 5) against lives sized
/// for 1..150 rounds.
/// </summary>
public static class FightConstants
{
    private static readonly double[] roundDamageFactor = BuildRoundDamageFactors();

    private static readonly Lazy<double[,,,]> deviationTable = new(BuildStandardDeviation);

    public static double[,,,] standardDeviation => deviationTable.Value;

    /// <summary>
    /// Damage of the first <paramref name="rounds"/> hits: 0 for 0 rounds, then 1, 2.4, 4.36, ...
    /// </summary>
    public static double GetRoundDamageFactor(int rounds) =>
        roundDamageFactor[Math.Clamp(rounds, 0, roundDamageFactor.Length - 1)];

    private static double[] BuildRoundDamageFactors()
    {
        var f = new double[FightSimulator.MAX_SIMULATED_ROUNDS + 2];
        for (var i = 1; i < f.Length; i++)
            f[i] = f[i - 1] + Math.Pow(1 + FightSimulator.RAGE_BONUS, i - 1);
        return f;
    }

    private static double[,,,] BuildStandardDeviation()
    {
        const int fights = 2000, rounds = FightSimulator.MAX_SIMULATED_ROUNDS;
        double[] blocks = [0, 0.25, 0.40];
        double[] critModifiers = [1, 5];
        var table = new double[blocks.Length, 11, critModifiers.Length, rounds];
        var rnd = new Random(rounds);
        var sum = new double[rounds];
        var sumSq = new double[rounds];
        for (var b = 0; b < blocks.Length; b++)
        for (var p = 0; p < 11; p++)
        for (var c = 0; c < critModifiers.Length; c++)
        {
            var critChance = p * 5 / 100.0;
            var critHit = 2 + critModifiers[c] / 100;
            // Mean damage of one hit, as FightSimulator.getFightRounds counts it.
            var mean = (1 - blocks[b]) * (1 + (critHit - 1) * critChance);
            Array.Clear(sum);
            Array.Clear(sumSq);
            for (var n = 0; n < fights; n++)
            {
                double dealt = 0, before = 0;
                var hit = 0;
                for (var r = 0; r < rounds; r++)
                {
                    // Life that the mean hit takes exactly r + 1 rounds to deal.
                    var life = mean * GetRoundDamageFactor(r + 1);
                    while (dealt < life)
                    {
                        var roll = rnd.NextDouble();
                        var outcome = roll < blocks[b] ? 0 : roll < blocks[b] + (1 - blocks[b]) * critChance ? critHit : 1;
                        before = dealt;
                        dealt += outcome * Math.Pow(1 + FightSimulator.RAGE_BONUS, hit++);
                    }
                    var needed = hit - (dealt - life) / (dealt - before);
                    sum[r] += needed;
                    sumSq[r] += needed * needed;
                }
            }
            for (var r = 0; r < rounds; r++)
            {
                var avg = sum[r] / fights;
                table[b, p, c, r] = Math.Sqrt(Math.Max(0, sumSq[r] / fights - avg * avg));
            }
        }
        return table;
    }
}
