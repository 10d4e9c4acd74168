/*
 * Localized names for dice faces, plus the account's dice game state: games left, the next free
 * game time and the current dice parsed from a server status string. Property changes are
 * announced through the account, and rolls are sent as commands through the account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public static class DiceTypeExtensions {
    public static string ToLocalizedString(this DiceType diceType) {
        // A face with no arm here, such as None, makes the switch expression throw at runtime.
        return diceType switch {
            DiceType.RollAgain => Resources.Dice_RollAgain,
            DiceType.Gold => Resources.Gold,
            DiceType.Stone => Resources.FortressStone,
            DiceType.Wood => Resources.FortressWood,
            DiceType.Souls => Resources.UnderworldSouls,
            DiceType.Splinter => Resources.BlacksmithSplinters,
            DiceType.Hourglass => Resources.QuickSandGlass,
            DiceType.FiveHourglass => "Five Hourglasses",
        };
    }
}

public sealed class DiceGame : GameElement {
    #region fields

    private int _gamesLeft;
    private DateTime _nextFreeGame;

    #endregion

    #region ctor

    public DiceGame(Account acc)
        : base("DiceGame", acc, LogSource.Account) {

    }

    #endregion

    #region properties

    public List<DiceType> CurrentDice { get; private set; }

    public int GamesLeft {
        get => _gamesLeft;
        set {
            if (_gamesLeft == value) {
                return;
            }

            _gamesLeft = value;
            Account.NotifyPropertyChanged("GamesLeft");
        }
    }

    public DateTime NextFreeGame {
        get => _nextFreeGame;
        set {
            if (_nextFreeGame == value) {
                return;
            }

            _nextFreeGame = value;
            Account.NotifyPropertyChanged("NextFreeGame");
        }
    }

    #endregion

    #region methods

    /// <summary>
    /// The lucky day sub-event raises the daily game count from 10 to 20.
    /// </summary>
    public int MaxGames() {
        if (!Account.SubEvent.HasFlag(SubEvent.LuckyDay)) {
            return 10;
        }

        return 20;
    }

    /// <summary>
    /// Only the first five entries are kept, and each is parsed as an integer dice type; a
    /// non-numeric entry makes int.Parse throw.
    /// </summary>
    public void Update(string dicestatus) {
        CurrentDice = dicestatus.MakeList().Take(5)
            .Select(d => (DiceType)int.Parse(d))
            .ToList();
    }

    public Response RollDice(DiceGameType rollDiceType, DiceType[] dices)
        => Account.Send(new RollDiceCommand(rollDiceType, dices));

    public void ResetGame() {
        // Null means no round is in progress, so the tasker's next game starts with a first roll.
        CurrentDice = null;
    }
    #endregion
}
