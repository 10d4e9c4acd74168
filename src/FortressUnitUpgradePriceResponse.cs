/*
 * Parses an upgrade price reply into each fortress unit's UpgradeCosts, three values per unit in
 * the order soldier, magicians, archer.
 */
using System.Collections.Generic;

namespace TorleLix.Common;

public class FortressUnitUpgradePriceResponse : BaseResponse
{
    #region Constructors (1)

    public FortressUnitUpgradePriceResponse(Account acc, string raw, ICommand cmd) : base(acc, cmd, raw)
    {
        var data = MakeList(raw, false);

        Account.Fortress.Units[FortressUnitType.Soldier].UpgradeCosts = GetPriceValues(data.Slice(0, data.Count));
        Account.Fortress.Units[FortressUnitType.Magicians].UpgradeCosts = GetPriceValues(data.Slice(3, data.Count - 3));
        Account.Fortress.Units[FortressUnitType.Archer].UpgradeCosts = GetPriceValues(data.Slice(6, data.Count - 6));
    }

    /// <summary>
    /// Reads the first three entries of a slice as next level, wood and stone; fewer than nine
    /// entries overall or a non-numeric value throws.
    /// </summary>
    private static EnumMap<CostType, int> GetPriceValues(List<string> data)
    {
        return new EnumMap<CostType, int>
        {
            [CostType.NextLevel] = int.Parse(data[0]),
            [CostType.Wood] = int.Parse(data[1]),
            [CostType.Stone] = int.Parse(data[2])
        };
    }

    #endregion Constructors
}
