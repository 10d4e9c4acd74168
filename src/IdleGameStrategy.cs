/*
 * Builds an ordered list of building level targets for a strategy type and hands out the next
 * building to upgrade, consuming targets as they are reached. Preset types share a common prefix
 * and differ in the orders appended after it. Custom copies the user's list. Cheapest, None and an
 * exhausted list fall back to the cheapest building.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public class IdleGameStrategy
{
    #region Constructors (1)

    public IdleGameStrategy(IdleGameStrategyType pType, List<Tuple<IdleGameBuildingType, int>> pCustom)
    {
        IdleGameBuildOrders = new();
        // Cheapest and None keep no order list and always buy the cheapest building.
        if (pType is IdleGameStrategyType.Cheapest or IdleGameStrategyType.None)
        {
            BuyCheapest = true;
            return;
        }
        else { BuyCheapest = false; }

        if (pType == IdleGameStrategyType.Custom)
        {
            // pCustom must be non-null here; IdleGameBuildings only passes Custom after its setter
            // has checked the list.
            foreach (var tuple in pCustom)
                IdleGameBuildOrders.Add(new(tuple.Item1, tuple.Item2));
            return;
        }

        addOrders([
            (IdleGameBuildingType.Seat, 50),
            (IdleGameBuildingType.PopcornStand, 1),
            (IdleGameBuildingType.Seat, 100),
            (IdleGameBuildingType.PopcornStand, 25),
            (IdleGameBuildingType.ParkingLot, 1),
            (IdleGameBuildingType.PopcornStand, 50),
            (IdleGameBuildingType.Seat, 250),
            (IdleGameBuildingType.PopcornStand, 100),
            (IdleGameBuildingType.Trap, 1),
            (IdleGameBuildingType.ParkingLot, 50),
            (IdleGameBuildingType.PopcornStand, 250),
            (IdleGameBuildingType.Trap, 25),
            (IdleGameBuildingType.ParkingLot, 100),
            (IdleGameBuildingType.Trap, 50)
            ]);

        // RushImportantLevels stops after the 14 shared orders.
        if (pType == IdleGameStrategyType.RushImportantLevels)
            return;

        addOrders([
            (IdleGameBuildingType.ParkingLot, 250),
            (IdleGameBuildingType.Drinks, 1),
            (IdleGameBuildingType.Trap, 100)]);

        // Days20 and Days5AndLate append further orders; any other type keeps the 17 orders built
        // so far.
        if (pType == IdleGameStrategyType.Days20)
        {
            addOrders([
                (IdleGameBuildingType.Seat, 500),
                (IdleGameBuildingType.Drinks, 25),
                (IdleGameBuildingType.Trap, 100)]);
            return;
        }

        if (pType == IdleGameStrategyType.Days5AndLate)
        {
            addOrders([
                (IdleGameBuildingType.Drinks, 25),
                (IdleGameBuildingType.Trap, 250),
                (IdleGameBuildingType.Drinks, 100),
                (IdleGameBuildingType.Seat, 500)]);
            return;
        }
    }
    #endregion Constructors

    #region Properties (2)

    public List<IdleGameBuildOrder> IdleGameBuildOrders { get; private set; }

    public bool BuyCheapest { get; private set; }

    #endregion Properties

    #region Methods (2)

    public IdleGameBuildingType getNextBuilding(IdleGameBuildings pBuildings)
    {
        while (true)
        {
            // An exhausted list switches permanently to buying the cheapest building.
            if (IdleGameBuildOrders.Count == 0)
                BuyCheapest = true;
            if (BuyCheapest)
                return pBuildings.getCheapestBuilding().Type;
            var nextBuildingGame = IdleGameBuildOrders.First();
            // Returns the first target not yet reached. With (Seat, 50) first and Seat already at
            // 50, that order is removed and (PopcornStand, 1) is checked next.
            if (pBuildings.Buildings[nextBuildingGame.BuildingType].Level < nextBuildingGame.Level)
                return nextBuildingGame.BuildingType;
            IdleGameBuildOrders.RemoveAt(0);
        }
    }

    /// <summary>
    /// Appends each type and level pair in array order.
    /// </summary>
    private void addOrders((IdleGameBuildingType, int)[] orders)
    {
        foreach (var order in orders)
        {
            var (type, level) = order;
            IdleGameBuildOrders.Add(new(type, level));
        }
    }

    #endregion Methods
}
