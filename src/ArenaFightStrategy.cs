/*
 * Picks an arena opponent in one of three ways: from a configured name list (at random or in
 * turn), uniformly at random from a proposed enemy list, or by simulating a fight against each
 * proposed enemy and taking the best win chance. The name-list methods build a bare Player that
 * has only its server and name set. The in-turn method keeps its position in an index the caller
 * owns and passes by ref, so the caller must keep that variable between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;



namespace TorleLix.Common;

internal static class ArenaFightStrategy
{
    #region Favoritfight

    public static Player getFavorizedPlayer(Server server, string[] enemies)
    {
        // Only the first entry is checked: an empty array or an empty first name means no names
        // are configured, and null is returned.
        if (enemies.Length == 0 || string.IsNullOrEmpty(enemies[0]))
        {
            return null;
        }
        Player enemyPlayer = new(server);
        enemyPlayer.Name = enemies[Random.Shared.Next(enemies.Length)];
        return enemyPlayer;
    }

    public static Player getFavorizedPlayerInOrder(Server server, string[] enemies, ref int currentIndex)
    {
        if (enemies.Length == 0 || string.IsNullOrEmpty(enemies[0]))
        {
            return null;
        }
        // Resets an index that is out of range, for example when the list got shorter since the
        // last call.
        if (currentIndex >= enemies.Length)
        {
            currentIndex = 0;
        }
        Player enemyPlayer = new(server);
        enemyPlayer.Name = enemies[currentIndex];
        currentIndex++;
        // Wraps after advancing: with 3 names and index 2, the third name is returned and the
        // index becomes 0.
        if (currentIndex >= enemies.Length)
        {
            currentIndex = 0;
        }
        return enemyPlayer;
    }

    #endregion



    public static Player getProposedArenaFighterRandomly(List<Player> enemyList)
    {
        if (enemyList.Count == 0)
        {
            return null;
        }
        return enemyList.ElementAt(Random.Shared.Next(enemyList.Count));
    }

    /// <summary>
    /// Selects an arena opponent based on fight simulation results
    /// </summary>
    public static Player getProposedArenaFighterSimulated(ILogger logInstance, Account refAccount, List<Player> enemyList)
    {
        Dictionary<Player, double> winChances = [];

        foreach (Player p in enemyList)
        {
            try
            {
                // A strength of 0 marks an enemy whose data is not loaded; it gets no win chance,
                // so the filter below drops it.
                if (p.getStrength() > 0)
                {
                    (DSkillJar, DSkillJar) skillBoni = refAccount.getSkillBoni();
                    // The first bonus in the pair is replaced with the opponent's potion bonus
                    // before simulating.
                    skillBoni.Item1 = p.getPotionBonus();
                    // The simulation result is scaled by 100, so 0.63 is stored as 63, on the same
                    // scale as MinArenaChance.
                    winChances.Add(p, IFightSimulator.Instance.simulate(refAccount, p, skillBoni, (DSkillJar.Empty, DSkillJar.Empty)
                        , !GlobalSettings.Settings.EnableNewSimulation ? SimulationType.Simple : SimulationType.FightMechanic) * 100);
                }
                else
                {
                    logInstance.writeLog("Player not correctly loaded. FightSimulation was skipped", LogWeight.Debug, LogSource.Arena);
                }
            }
            catch (NullReferenceException ex)
            {
                // A failed simulation is logged and that enemy is skipped; the loop goes on with
                // the next one.
                logInstance.writeLog($"Further information for crash in arena simulate fight:" +
                    $"{Environment.NewLine}Oppon. Strength null? {p.getStrength() == 0}{Environment.NewLine}Chosen player: {p.Name}, {p.Server}{Environment.NewLine}", LogWeight.Error, LogSource.Arena, ex);
            }
        }

        // Narrows the list to favourite characters only when at least one of them was proposed;
        // otherwise every enemy is kept.
        if (refAccount.Settings.ArenaFavoriteChars.Any(x => enemyList.Any(y => y.Name == x)))
        {
            enemyList = enemyList.Where(p => refAccount.Settings.ArenaFavoriteChars.Contains(p.Name)).ToList();
        }

        // Keeps chances strictly above the minimum, best first: with chances 40, 75 and 60 and a
        // minimum of 50, the order is 75, 60, and the enemy at 75 is returned.
        List<Player> enemySortedList = [.. enemyList.Where(p => winChances.TryGetValue(p, out double chance) && chance > GlobalSettings.Settings.MinArenaChance).OrderByDescending(x => winChances[x])];
        // If no enemy passes, a warning is logged and null is returned.
        if (enemySortedList == null || enemySortedList.Count <= 0)
        {
            logInstance.writeLog(Resources.ArenaSkippedEnemyRound, LogWeight.Warn, LogSource.Arena);
            return null;
        }
        return enemySortedList.First();
    }

}
