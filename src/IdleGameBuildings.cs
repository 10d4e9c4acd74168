/*
 * Holds the idle game state. Update parses a server list into per-building levels, incomes, timers
 * and costs, plus totals for money and runes. It then rebuilds the build strategy when settings
 * changed or totals moved sharply. The active strategy type lives in activeStrat, whose setter
 * falls back to RushImportantLevels when Custom has no order list. It also records the custom
 * list's hash so later calls can detect edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using TorleLix.Properties;

namespace TorleLix.Common;

public class IdleGameBuildings : GameElement
{
    #region Fields (3)

    private IdleGameStrategyType _activeStrat;
    /// <summary>
    /// Hash of the custom order list when Custom became active; -1 until then.
    /// </summary>
    private int customOrderHashCode = -1;

    #endregion Fields

    #region Constructors (1)

    public IdleGameBuildings(Account acc) : base(nameof(IdleGameBuildings), acc)
    {
        activeStrat = Account.Settings.IdleGameBuildStrategy;
        Strategy = new IdleGameStrategy(activeStrat, Account.Settings.IdleGameBuildCustomOrderList);
    }

    #endregion Constructors

    #region Properties (9)

    public Dictionary<IdleGameBuildingType, IdleGameBuilding> Buildings { get; private set; } = new();

    public BigInteger Money { get; private set; }

    public BigInteger Runes { get; private set; }

    public BigInteger AvailableRunes { get; private set; }

    public BigInteger CompleteMoney { get; private set; }

    public BigInteger OverAllIncomePerS { get; private set; }

    public BigInteger NextTraderTime { get; private set; }

    public IdleGameStrategy Strategy { get; private set; }

    private IdleGameStrategyType activeStrat
    {
        get => _activeStrat;
        set
        {
            if (value == IdleGameStrategyType.Custom)
                if (Account.Settings.IdleGameBuildCustomOrderList == null)
                {
                    _activeStrat = IdleGameStrategyType.RushImportantLevels;
                    Account.Log.writeLog(Resources.IdleGameWrongCustomOrder, LogWeight.Error,
                        LogSource.Arena);
                    return;
                }
                else
                {
                    customOrderHashCode = HashGen.GetSequenceHashCode(Account.Settings.IdleGameBuildCustomOrderList);
                }

            _activeStrat = value;
        }
    }

    #endregion Properties

    #region Methods (5)

    public void update(string idle)
    {
        // Every entry is converted to BigInteger so the fixed offsets below index one flat array.
        var idleArray = SFTools.MakeList(idle)
                                .Select(value => SFTools.ConvertToBigInt(value))
                                .ToArray();
        var prevMoney = Money;
        var prevrunes = Runes;
        var prevavailableRunes = AvailableRunes;
        var oldincome = getIncomeSum();

        foreach (IdleGameBuildingType id in Enum.GetValues(typeof(IdleGameBuildingType)))
        {
            // Enum value 0 is not a building; every other value doubles as its base offset into
            // the array.
            if ((int)id == 0)
                continue;
            var pos = (int)id;
            // The building object is created on the first update and reused afterwards.
            _ = Buildings.TryAdd(id, new(id));
            var building = Buildings[id];
            // Each building's fields sit at fixed strides from its value: for id 1, level is entry
            // 3, income 13, gather start 23 and next gather 33.
            building.Level = (int)idleArray[pos + 2];
            building.Income = idleArray[pos + 12];
            long start = (long)idleArray[pos + 22];
            building.NextGather = Account.Server.GetLocalTime(start);
            long nextStart = (long)idleArray[pos + 32];
            building.NextNextGather = Account.Server.GetLocalTime(nextStart);

            building.IncomeDuration = nextStart - start;
            building.IsGolden = (int)idleArray[pos + 52] == 1;
            building.UpgradeCost = idleArray[pos + 77];
            building.UpgradeCost10 = idleArray[pos + 87];
            building.UpgradeCost25 = idleArray[pos + 97];
            building.UpgradeCost100 = idleArray[pos + 107];
            // Income is divided by duration as integers before rounding, so 1000 over 300 seconds
            // gives 3; a non-positive duration gives 0.
            building.IncomePerS =
                building.IncomeDuration > 0 ? 
                    (BigInteger)Math.Round((double)(double)BigInteger.Divide(building.Income, building.IncomeDuration), 2) 
                    : (BigInteger)0;
        }

        NextTraderTime = idleArray[63];
        Money = idleArray[72];
        Runes = idleArray[76];
        CompleteMoney = idleArray[74];
        AvailableRunes = idleArray[75];
        OverAllIncomePerS = getIncomeSum();

        // Non-short-circuit ors evaluate every test. A rebuild is forced when money or total
        // income falls below 95% of its previous value, runes rise, or available runes fall.
        // Previous money 1000 and current 900 triggers it, and a rebuild restarts the order list.
        var needUpdate = prevMoney * (BigInteger)95 / 100 > Money |
                         prevrunes < Runes | prevavailableRunes > AvailableRunes | oldincome * (BigInteger)95 / 100 > OverAllIncomePerS;
        updateStrategyIfNeeded(needUpdate);
    }

    private BigInteger getIncomeSum()
    {
        BigInteger sum = 0;
        foreach (var building in Buildings.Values)
            sum += building.IncomePerS;
        return sum;
    }

    public IdleGameBuilding getCheapestBuilding()
    {
        return Buildings.Values.MinBy(a => a.UpgradeCost);
    }

    public void updateStrategyIfNeeded(bool forceUpdate = false)
    {
        // A forced update rebuilds from settings even if nothing changed.
        if (forceUpdate)
        {
            activeStrat = Account.Settings.IdleGameBuildStrategy;
            Strategy = new(activeStrat, Account.Settings.IdleGameBuildCustomOrderList);
            return;
        }

        if (activeStrat != Account.Settings.IdleGameBuildStrategy ||
             (Account.Settings.IdleGameBuildStrategy == IdleGameStrategyType.Custom &&
             customOrderHashCode != HashGen.GetSequenceHashCode(Account.Settings.IdleGameBuildCustomOrderList)))
        {
            // Skips the rebuild only in the fallback state (Custom set without a list,
            // RushImportantLevels already active), so the setter's error is not logged on every
            // call.
            if (Account.Settings.IdleGameBuildStrategy != IdleGameStrategyType.Custom ||
                Account.Settings.IdleGameBuildCustomOrderList is not null ||
                activeStrat != IdleGameStrategyType.RushImportantLevels)
            {
                activeStrat = Account.Settings.IdleGameBuildStrategy;
                Strategy = new(activeStrat, Account.Settings.IdleGameBuildCustomOrderList);
            }
        }
    }

    public BigInteger getSacrificeTarget() 
    {
        switch (Account.Settings.IdleGameSacrificeStrategy)
        {
            case IdleGameSacrificeStrategy.StaticAmount:
                return Account.Settings.IdleGameSacrificeStatic;
            case IdleGameSacrificeStrategy.IncreasingAmount:
                if (Runes == 0)
                    return Account.Settings.IdleGameSacrificeIncreasingMin;
                // Targets a percentage above current runes: 10 percent with 2000 runes gives (110
                // * 2000) / 100 = 2200.
                return (100 + Account.Settings.IdleGameSacrificeIncreasing) * Runes / 100;
            default:
                throw new ArgumentException($"Undefined Sacrifice Strategy{nameof(Account.Settings.IdleGameSacrificeStrategy)}");
        }
    }

    #endregion Methods
}
