/*
 * Wraps a DiceType with a display name. The string constructor parses an enum member name and
 * delegates to the DiceType constructor. That constructor looks up a localized resource name, uses
 * the raw enum name when the lookup yields null, and otherwise title-cases the result.
 */
using System;
using System.Globalization;
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// Dice Types in the center Dice Game.
/// </summary>
public class DiceGameDiceType : BaseClass
{
    #region Constructors (2)

    /// <summary>
    /// Parses the name of a dice type.
    /// </summary>
    public DiceGameDiceType(string value) : this(Enum.Parse<DiceType>(value))
    {
    }

    public DiceGameDiceType(DiceType diceType) : base("DiceGameDiceType")
    {
        this.DiceType = diceType;
        // Only the eight listed values have an arm; any other DiceType value makes this switch
        // expression throw.
        Name = this.DiceType switch
        {
            DiceType.RollAgain => Resources.Dice_RollAgain,
            DiceType.Gold => Resources.Gold,
            DiceType.Stone => Resources.FortressStone,
            DiceType.Wood => Resources.FortressWood,
            DiceType.Souls => Resources.UnderworldSouls,
            DiceType.Splinter => Resources.BlacksmithSplinters,
            DiceType.Hourglass => Resources.QuickSandGlass,
            DiceType.FiveHourglass => "Five Hourglasses"
        };
        if (Name == null)
        {
            Name = this.DiceType.ToString();
            return;
        }

        // ToTitleCase leaves all-capital words unchanged, so the name is lowercased first: "FIVE
        // HOURGLASSES" becomes "five hourglasses" and then "Five Hourglasses", following the
        // current culture.
        Name = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Name.ToLower());
    }

    #endregion Constructors

    #region Properties (2)

    public DiceType DiceType { get; private set; }

    /// <summary>
    /// Name of the dice
    /// </summary>
    public string Name { get; private set; }

	#endregion Properties

    #region Methods (1)

    public override string ToString()
	{
		return this.Name;
	}

	#endregion Methods
}
