/*
 * Plays the account's dice games automatically. DoDiceGame checks the retry time, the setting and
 * the prerequisites, then calls PlayGame repeatedly while games remain. A game starts with a first
 * roll whose type (free or hourglass) is chosen from the remaining limits, then a second roll that
 * keeps the best die face and rerolls the others. Whether DiceGame.CurrentDice is null decides
 * which round runs, and it is reset after every second round. Failures push the next check one
 * hour ahead.
 */
using System;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class DiceGameTasker : Tasker {
    private Account acc;
    DateTime NextDicegameCheck;

    public DiceGameTasker(Account acc)
        : base(acc, LogSource.DiceGame) {
        this.acc = acc;
    }

    public DiceGame DiceGame => acc.DiceGame;

    private bool IsEpicEvent() {
        return acc.SubEvent.HasFlag(SubEvent.EpicGamble);
    }

    public void DoDiceGame() {
        // NextDicegameCheck starts at DateTime.MinValue, so the first call always passes this
        // check.
        if (NextDicegameCheck > DateTime.Now) {
            return;
        }

        if (!Settings.DiceGameActive) {
            return;
        }

        // The Tower must be unlocked and at least one pet owned; a missing Tower entry counts as
        // locked because null is not true.
        if (acc.DungeonCollection[DungeonType.Tower]?.IsUnlocked != true) {
            return;
        }

        if (acc.PetCollection.Pets.IsEmpty()) {
            return;
        }

        // During the epic gamble event a free bag slot is required up front; without one, checks
        // pause for an hour.
        if (IsEpicEvent() && !acc.Bag.MakeFreeSlot().HasValue) {
            Warn("Must have an inventory slot to play dice game during epic event");
            NextDicegameCheck = DateTime.Now.AddHours(1);
            return;
        }

        // The loop stops as soon as a round fails, with a short random pause between games.
        while (DiceGame.GamesLeft > 0) {
            if (!PlayGame()) {
                break;
            }

            SFTools.SleepRandom(300, 1400);
        }
    }

    /// <summary>
    /// For example, with 10 max games and 7 left, 3 have been played; with a setting of 5 the
    /// hourglass cap is 5, 2 have been used and 3 remain; owning 1 hourglass gives toUse = 1, so
    /// Hourglass is returned.
    /// </summary>
    private DiceGameType GetNextGameType() {
        int maxGames = DiceGame.MaxGames();
        int played = maxGames - DiceGame.GamesLeft;

        if (played == 0 || CanPlayForFree()) {
            return DiceGameType.Free;
        }

        // Capped at maxGames - 1 because the first game is counted as free.
        int maxHourlass = Math.Min(IsEpicEvent() ? Settings.DiceGameMaxHourGlassTryEpic : Settings.DiceGameMaxHourGlassTry, (maxGames - 1));

        int hourglassUsed = played - 1;
        int hourglassLeft = maxHourlass - hourglassUsed;
        int reachable = (int)acc.QuickSandGlassAmount;
        int toUse = Math.Min(hourglassLeft, reachable);
        if (toUse <= 0) {
            return DiceGameType.None;
        }

        return DiceGameType.Hourglass;
    }

    private bool CanPlayForFree() {
        if (DiceGame.NextFreeGame > DateTime.Now) {
            return false;
        }

        // Uses the server's time of day: no free game is assumed in the first 30 minutes, one is
        // assumed from 3 hours on, and in between the account is refreshed and the stored time is
        // checked again.
        var currentTime = acc.Server.CurrentTime.TimeOfDay;
        //If there was a reset just before the dicegame should be free, infor server before playing
        if (currentTime <= TimeSpan.FromMinutes(30)) {
            return false;
        }
        //Beyond taht a free dicegame should be availible unless server has not yet updated
        if (currentTime >= TimeSpan.FromHours(3)) {
            return true;
        }

        acc.Update(); //If we have already requested the current time update.
        return DiceGame.NextFreeGame <= DateTime.Now;
    }

    private bool PlayGame() {
        // Every round needs a free bag slot before anything is sent.
        if (!acc.Bag.MakeFreeSlot().HasValue) {
            Warn(Resources.inventarVollDiceGame);
            return false;
        }

        var currentDice = DiceGame.CurrentDice;
        if (currentDice == null) {
            return PlayFirstRound();
        }


        // When all dice show the same face, the second round is sent with an empty array.
        if (DiceGame.CurrentDice
                .Distinct()
                .Count() == 1) {
            return PlaySecondRound([]);
        }

        SFTools.SleepRandomSeconds(2, 4);

        var diceToKeep = GetDiceToKeep(currentDice);

        // Dice that match the chosen face are kept and the others become RollAgain. For example,
        // keeping Gold turns [Gold, Wood, Gold, Souls, Gold] into [Gold, RollAgain, Gold,
        // RollAgain, Gold].
        var dicesToSet = this.DiceGame.CurrentDice
            .Select(dix => dix == diceToKeep ? dix : DiceType.RollAgain).ToArray();
        return PlaySecondRound(dicesToSet);
    }

    private bool PlayFirstRound() {

        var nextGame = GetNextGameType();
        if (nextGame == DiceGameType.None) {
            return false;
        }

        InfoFmt(Resources.DiceGameRoundBegin, 1);

        var response = acc.Send(new RollDiceCommand(nextGame, []));
        // The send is expected to refresh CurrentDice, so null or empty dice count as a failure
        // even when no error is reported.
        if (response.IsError || DiceGame.CurrentDice == null || DiceGame.CurrentDice.Count <= 0) {
            NextDicegameCheck = DateTime.Now.AddHours(1);
            Error($"Could not roll dice: {response.ErrorString}");
            return false;
        }

        var dices = DiceGame.CurrentDice.Select(x => x.ToLocalizedString());
        var diceString = string.Join(", ", dices);

        InfoFmt("    " + Resources.DiceGameRoundTypeResult, 1, diceString);
        return true;
    }

    private DiceType GetDiceToKeep(System.Collections.Generic.List<DiceType> dices) {
        // The priority list is read only up to its first None entry; later entries are ignored.
        var keepableDice =
            Settings.DiceGamePriority.Select(e => e.GetEnum()).TakeWhile(e => e != DiceType.None).ToList();

        // With the setting on during the epic event, any rolled Souls die is kept ahead of every
        // other preference.
        if (Settings.DiceGamePrioritizeSoulsOnEpicEvent && IsEpicEvent() && dices.Contains(DiceType.Souls)) {
            return DiceType.Souls;
        }

        if (keepableDice.IsEmpty()) {
            // Without preferences the most frequent face wins; because OrderByDescending is
            // stable, ties go to the face that appears first.
            return dices
                .GroupBy(a => a)
                .OrderByDescending(a => a.Count())
                .Select(grp => grp.Key).FirstOrDefault();
        }

        // Only preferred faces count: the highest count wins, and ties go to the earlier priority.
        // If no die is preferred, the default DiceType value is returned.
        return dices.Where(keepableDice.Contains)
            .GroupBy(e => e)
            .OrderByDescending(grp => grp.Count())
            .ThenBy(grp => keepableDice.FindIndex(e => e == grp.Key))
            .Select(grp => grp.Key)
            .FirstOrDefault();
    }

    private bool PlaySecondRound(DiceType[] dices) {

        var dices1 = dices.Where(a => a != DiceType.None).Select(a => a.ToLocalizedString());

        var str = string.Join(", ", dices1);
        InfoFmt(Resources.DiceGameRoundTypeActionLog, 2, str);

        // The second roll is always sent as the Free type.
        var response = DiceGame.RollDice(DiceGameType.Free, dices);
        var currentDiceGame = DiceGame.CurrentDice;
        if (response.IsError || currentDiceGame == null || currentDiceGame.Count <= 0) {
            Error($"Error occured during second dice game round: {response.ErrorString}");
            NextDicegameCheck = DateTime.Now.AddHours(1);
            DiceGame.ResetGame();
            return false;
        }

        var dices2 = currentDiceGame.Select(x => x.ToLocalizedString());
        var diceString = string.Join(", ", dices2);
        InfoFmt("    " + Resources.DiceGameRoundTypeResult, 2, diceString);

        if (response.DiceReward is { } diceReward) {
            // Counts how many final dice show the rewarded face, for the log message.
            var amount = currentDiceGame.Count(d => d == diceReward.Type);
            InfoFmt(Resources.DiceGameWon, diceReward.Type.ToLocalizedString(), diceReward.Amount.Pretty(), amount);
        } else {
            Info(Resources.DiceGameLost);
        }

        // Reset so that the next PlayGame starts a fresh first round.
        DiceGame.ResetGame();

        return true;
    }
}
