/*
 * Tracks an account's wheel-of-fortune state and decides whether and how the next spin is paid.
 * NextLuckyPayment prefers a due free spin. After that it uses lucky coins, and it falls back to
 * mushrooms when spending 10 coins would drop below the configured minimum. LuckyTurnPossible adds
 * the daily cap and a check for the chosen method. LuckyTurn sends the spin only after securing a
 * free bag slot. The setters raise change notifications only when the value really changes.
 */
using System.ComponentModel;
using System.Resources;
using TorleLix.Properties;

namespace TorleLix.Common;

public class WheelOfFortune : GameElement, INotifyPropertyChanged
{
    private int _luckyCoins;
    private int _luckyTurnsToday;


    public WheelOfFortune(Account acc) : base(nameof(WheelOfFortune), acc, LogSource.WheelOfFurtune)
    {
    }

    public int LuckyCoins
    {
        get => _luckyCoins;
        set
        {
            if (value == _luckyCoins) return;
            _luckyCoins = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LuckyCoins)));
        }
    }

    public int LuckyTurnsToday
    {
        get => _luckyTurnsToday;
        set
        {
            if (value == _luckyTurnsToday) return;
            _luckyTurnsToday = value;
            // Bindings to the account's WheelOfFortuneString are refreshed too, as well as this
            // property.
            Account.NotifyPropertyChanged(nameof(Account.WheelOfFortuneString));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LuckyTurnsToday)));
        }
    }

    public DateTime LuckyNextFreeTurn { get; set; }

    /// <summary>
    /// The daily cap doubles from 20 to 40 while the LuckyDay sub-event flag is set.
    /// </summary>
    public int MaxLuckyTurnsPerDay => Account.SubEvent.HasFlag(SubEvent.LuckyDay) ? 40 : 20;

    /// <summary>
    /// Example with MinLuckyCoins 20: 35 coins would leave 25 after a spin, so coins are chosen; 25
    /// coins would leave 15, so mushrooms are chosen.
    /// </summary>
    public FortunePaymentType NextLuckyPayment =>
        LuckyNextFreeTurn <= DateTime.Now ? FortunePaymentType.FreeTurn : // If a free turn is available
        LuckyCoins - 10 < Account.Settings.MinLuckyCoins ? FortunePaymentType.Mushrooms: FortunePaymentType.LuckyCoins;


    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// ignoreSettings only lowers the floor to zero; a spin always needs at least 10 coins.
    /// </summary>
    private bool CheckLuckyCoins(bool ignoreSettings) => LuckyCoins - 10 >= (ignoreSettings ? 0 : Account.Settings.MinLuckyCoins);

    /// <summary>
    /// Mushrooms must strictly exceed the minimum, and the setting that allows mushroom spins must
    /// be on.
    /// </summary>
    private bool CheckMushrooms() => Account.Mushrooms > Account.Settings.MinMushrooms && Account.Settings.LuckyTurnForMush;

    /// <summary>
    /// The coin branch repeats the test NextLuckyPayment used to choose coins, so it passes
    /// whenever MinLuckyCoins is not negative.
    /// </summary>
    public bool LuckyTurnPossible(bool ignoreSettings = false) => LuckyTurnsToday < MaxLuckyTurnsPerDay
                                                                  && NextLuckyPayment switch
                                                                  {
                                                                      FortunePaymentType.FreeTurn => true,
                                                                      FortunePaymentType.LuckyCoins => CheckLuckyCoins(ignoreSettings),
                                                                      FortunePaymentType.Mushrooms => CheckMushrooms(),
                                                                      _ => false
                                                                  };

    public Response? LuckyTurn()
    {
        // Without a free bag slot a warning is logged and null is returned before any other check.
        if (Account.Bag.MakeFreeSlot() == null)
        {
            Account.Log.writeLog(Resources.inventarVollWoF, LogWeight.Warn, LogSource.WheelOfFurtune);
            return null;
        }

        if (LuckyTurnPossible() == false) return null;
        // NextLuckyPayment is evaluated again here, so the command carries the method chosen at
        // send time.
        return Account.Send(new WheelOfFortuneCommand(NextLuckyPayment));
    }
}

public static class WheelOfFortuneData
{
    private static readonly ResourceManager rm = Resources.ResourceManager;

    public static string getLuckyTurnPaymentText(FortunePaymentType type)
    {
        // The resource key is the enum member name; GetString returns null for a missing key,
        // which leaves only the cost suffix.
        var text = rm.GetString(Enum.GetName(type)!);
        // The switch has no default arm, so an undefined enum value throws a
        // SwitchExpressionException.
        string cost = type switch
        {
            FortunePaymentType.LuckyCoins => " (10)",
            FortunePaymentType.Mushrooms => " (1)",
            FortunePaymentType.FreeTurn => ""
        };
        return text + cost;
    }

    public static string getResponseTypeText(FortuneResponseType type, int additionalValue)
    {
        string responseString = rm.GetString(Enum.GetName(type)!)!;

        if (type == FortuneResponseType.PetItem)
        {
            // Enum.GetName returns null for an undefined pet value, which gives empty parentheses.
            responseString += " (" + Enum.GetName(typeof(PetItemType), additionalValue) + ")";
        }


        return responseString;
    }
}
