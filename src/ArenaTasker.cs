/*
 * Runs one arena step per DoArena call. The step passes a chain of gates, picks an opponent by the
 * configured mode (or by suggestions while arena XP is below 10), schedules the next check,
 * attacks, logs the fight and may drop the opponent from the favourites. NextArenaCheck is shared
 * state: DoArena sets it, and Attack then overwrites it. FavOpponentIndex carries the position in
 * the favourites list between calls in rows mode.
 */
namespace TorleLix.Common;
using global::TorleLix.Properties;
using global::TorleLix.Updater;

public sealed class ArenaTasker : Tasker
{
    private int FavOpponentIndex;
    private DateTime NextArenaCheck;
    private Account account;

    public ArenaTasker(Account acc) : base(acc, LogSource.Arena)
    {
        account = acc;
    }

    public void DoArena()
    {
        // While this setting is on and the account is working, the method returns before setting
        // any next-check time, so the same test repeats on every call.
        var stopFights = Settings.ArenaStopFightsOnCityGuard &&
                         account.CurrentAction == ActionType.Work;
        if (stopFights)
        {
            return;
        }
        var mode = Settings.ArenaMode;
        if (mode == ArenaMode.Disabled)
        {
            return;
        }
        var now = DateTime.Now;
        if (NextArenaCheck > now)
        {
            return;
        }
        // The account's own free-fight time is a second gate, and leaving here also leaves
        // NextArenaCheck unchanged.
        if (account.NextFreeArena > now)
        {
            return;
        }

        Player? opponent;

        // The XP-first path overrides the mode and does not drop opponents by win chance, because
        // filterWorst is false.
        if (account.ArenaXP < 10 && Settings.ArenaXPFirst)
        {
            opponent = GetBestSuggested(filterWorst: false);
        }
        else
        {
            switch (mode)
            {
                // get the next fight for a random favorite
                case ArenaMode.Favorized:
                    opponent = GetFavorite(inOrder: false);
                    break;
                // get the next fight for the next favorite in their order
                case ArenaMode.FavorizedRows:
                    opponent = GetFavorite(inOrder: true);
                    break;
                // get the best fight for the scrapbook
                case ArenaMode.Scrapbook:
                    opponent = GetBestForScrapbook();
                    break;
                // get the next fight from the suggested fights
                case ArenaMode.Suggestions:
                    // Once arena XP reaches 10 with this setting on, no opponent is chosen, which
                    // leads to the 3 to 5 minute retry below.
                    opponent = Settings.ArenaStopAfter10Fights && account.ArenaXP >= 10
                                   ? null
                                   : GetBestSuggested(filterWorst: true);
                    break;
                default:
                    opponent = null;
                    break;
            }
        }
        if (opponent == null)
        {
            // With no opponent, the next try comes after a short random delay of 3 to 5 minutes
            // instead of the configured wait.
            NextArenaCheck = now.AddMinutesRandom(3, 5);
            return;
        }
        // Both bounds are raised to at least 10. For example, settings of 5 and 20 give bounds of
        // 10 and 20. Attack below replaces this time unless the server answers ERR_TOO_SOON.
        var min = Math.Max(10, GlobalSettings.Settings.ArenaMinWaitTime);
        var max = Math.Max(10, GlobalSettings.Settings.ArenaMaxWaitTime);
        NextArenaCheck = now.AddMinutesRandom(min, max);
        var response = Attack(opponent);
        if (response.IsError)
        {
            Warn("Error fighting in the arena: " + response.ErrorString);
            return;
        }
        var fight = response.FightResponse;
        if (fight == null)
        {
            Warn("Arena response does not contain battle information");
            return;
        }
        fight.LogArena();
        // This reads the setting again instead of the local mode, so a mode switch made by
        // GetBestSuggested during this call already applies here.
        switch (Settings.ArenaMode)
        {
            case ArenaMode.FavorizedRows or ArenaMode.Scrapbook:
                {
                  // The favourite is kept unless deletion is on, or unless delete-only-after-win
                  // is on and the fight was won. For example, with deletion off, only-after-win on
                  // and a lost fight, the method returns.
                  if (!Settings.ArenaDeleteFavOpponents &&
                      !(Settings.ArenaDeleteSuggestedOnlyAfterWin && fight.Reward.Won))
                      return;

                  // Every entry with this name is removed, duplicates included. In scrapbook mode
                  // the opponent may not be a favourite, and then the list stays the same.
                  Settings.ArenaFavoriteChars = Settings.ArenaFavoriteChars
                                                       .Where(name => name != opponent.Name).ToArray();
                  break;
                }
        }
    }

    /// <summary>
    /// With the favourites empty, calling this leaves rows or scrapbook mode for good, switching to
    /// Suggestions or to Disabled.
    /// </summary>
    private Player? GetBestSuggested(bool filterWorst)
    {
        var mode = Settings.ArenaMode;
        // An empty first entry counts as an empty favourites list, as in GetFavorite.
        if ((mode == ArenaMode.FavorizedRows || mode == ArenaMode.Scrapbook) && Settings.ArenaFavoriteChars.FirstOrDefault() is null or "")
        {
            Settings.ArenaMode = Settings.ArenaDisableArenaWhenFavoritesEmpty
                                    ? ArenaMode.Disabled : ArenaMode.Suggestions;
        }
        account.Send(new OpenArenaScreenCommand());
        // Ids of 0 are skipped. Each other id costs one CharacterCommand, and responses without a
        // player are dropped before the ignore rules apply.
        var opponentList = Enumerable.Select(account.NextBattleEnemies.Where(id => id != 0), id => account.Send(new CharacterCommand(id.ToString())).OtherPlayer)
                                     .OfType<Player>().Where(IsFightAllowed).ToList();
        if (opponentList.IsEmpty())
        {
            return null;
        }
        if (Settings.ArenaSimulateFight)
        {
            return GetBestSuggestedSimulated(opponentList, filterWorst);
        }
        // Without simulation, the pick is uniformly random among the allowed opponents.
        return opponentList[Random.Shared.Next(opponentList.Count)];

    }

    private bool IsFightAllowed(Player p)
    {
        if (Settings.ArenaIgnoreChars.Contains(p.Name))
        {
            return false;
        }
        // An empty guild name means no guild, so both guild checks are skipped and guildless
        // players are never rejected for guild reasons.
        if (p.GuildName is not "")
        {
            if (p.GuildName == account.GuildName)
            {
                return false;
            }
            if (Settings.ArenaIgnoreGuilds.Any(g => p.GuildName == g))
            {
                return false;
            }
        }
        // The class check applies only when the player's class maps to an exclude flag.
        if (p.Class.AsExludeClass() is ExcludeClass c)
        {
            if (Settings.ArenaIgnore.HasFlag(c))
            {
                return false;
            }
        }

        return true;
    }

    public Response Attack(Player foe)
    {
        var response = account.Send(new AttackCommand(foe.Name));
        // A not-found reply only adds a warning; the response still goes to the caller, who
        // handles it as an error.
        if (response.ErrorType is ResponseType.ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND)
        {
            WarnFmt(Resources.GegnerNichtGefunden, foe.Name);
        }
        if (response.ErrorType is not ResponseType.ERR_TOO_SOON)
        {
            // all other responses are probably a fight, and now we have to wait
            NextArenaCheck = DateTime.Now.AddMinutesRandom(11, 13);
        }
        return response;
    }

    private Player? GetFavorite(bool inOrder)
    {
        var favs = Settings.ArenaFavoriteChars;
        if (favs.Length == 0 || string.IsNullOrEmpty(favs[0]))
        {
            return null;
        }
        // In order, the index counts up across calls and wraps with modulo. With 3 favourites it
        // gives 0, 1, 2, 0, and after the list shrinks to 2 an index of 4 becomes 0, so it stays
        // in range.
        var i = inOrder ? FavOpponentIndex++ % favs.Length : Random.Shared.Next(favs.Length);
        // Only the name is set, which is all Attack uses.
        return new(account.Server) { Name = favs[i] };
    }

    private Player? GetBestForScrapbook()
    {
        if (account.Album?.Exists != true)
        {
            return null;
        }

        account.Send(new PollScrapbookCommand());
        var scrapbook = account.Album?.rawScrapbook;
        if (scrapbook == null)
        {
            return null;
        }
        var serverUrl = account.Server.Url;
        // The own skill total is both sent to the advice service and used as the upper limit for a
        // usable opponent.
        long maxAttrs = SkillsSum(account.Skills);
        List<ScrapBookAdvice> advices;
        try
        {
            advices = TorleLixUpdater.Instance.getScrapbookAdvice(serverUrl, scrapbook, maxAttrs);
        }
        catch (Exception)
        {
            Warn("Could not fetch best players for the scrapbook");
            return null;
        }
        // The sequence is lazy, so FirstOrDefault below fetches characters in advice order and
        // stops at the first one whose skill total does not exceed the own total.
        var opponentList = advices.Select(c => account.Send(new CharacterCommand(c.PlayerName)).OtherPlayer)
                                      .OfType<Player>();

        var best = opponentList.FirstOrDefault(a => SkillsSum(a.Skills) <= maxAttrs);
        if (best != null)
        {
            var nextBestCharAdvice = advices.FirstOrDefault(a => a.PlayerName == best.Name);
            Info($"Fighting {best.Name} for {nextBestCharAdvice.NewCount} new scrapbook items");
        }

        return best;
    }

    private Player? GetBestSuggestedSimulated(List<Player> opponentList, bool filterWorst)
    {
        var favorites = Settings.ArenaFavoriteChars.ToHashSet();
        var fightsWithFavs = opponentList.Where(p => favorites.Contains(p.Name)).ToList();
        // When any suggested opponent is a favourite, only the favourites are simulated.
        if(!fightsWithFavs.IsEmpty())
          opponentList = fightsWithFavs;

        var player = new BattleFighter(new UpgradeableFighter(account));
        var bestOpponent =
            opponentList
               .Select(opponent => CalcWinRate(player, opponent, filterWorst))
               .MaxBy(a => a?.Item2)?.Item1;
        if (bestOpponent == null)
        {
            Warn(Resources.ArenaSkippedEnemyRound);
        }

        return bestOpponent;
    }

    private static (Player opponent, double winRate)? CalcWinRate(BattleFighter player, Player opponent, bool filterWorst)
    {
        var opponentFighter = new BattleFighter(new UpgradeableFighter(opponent));
        // Runs 10000 simulated battles and turns the fraction into a percentage. A rate of 0.42
        // becomes 42, which filterWorst drops when the minimum chance is 50.
        var winRate = new Battle(player, opponentFighter).CalcWinrate(10000).winRate*100;
        if (filterWorst && winRate < GlobalSettings.Settings.MinArenaChance)
        {
            return null;
        }
        return (opponent, winRate);
    }

    internal static long SkillsSum(Skills skills)
    {
        // Base and bonus values are summed as long for each skill.
        return skills.getSkillList(true).Sum(a => (long)(a.Value.BaseValue + a.Value.BonusValue));
    }
}
