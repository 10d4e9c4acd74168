/*
 * Parses a slash-separated battle result from the server into a win flag and gold, experience,
 * mushroom, honor and item changes, and formats these as localized log lines.
 */
using System.Text;

namespace TorleLix.Common;

public class BattleReward
{
    public BattleReward(string rewardString, Server server = null)
    {
        // Trailing slashes are dropped so the split yields no empty trailing fields.
        rewardString = rewardString.TrimEnd('/');
        try
        {
            var array = rewardString.Split('/').Select(s => s.ConvertToInt64()).ToArray();

            // Field 0 is the win flag and field 1 is not read; each later field is read only when
            // the array is long enough, so a short response leaves the remaining changes at zero.
            Won = array[0] == 1;
            if (array.Length > 2)
                GoldChange = array[2] / 100.0;
            if (array.Length > 3)
                XPChange = (int) array[3];
            if (array.Length > 4)
                MushChange = (int) array[4];
            if (array.Length > 5)
                HonorChange = (int) array[5];
            if (array.Length > 9 && array[9] != 0) //item
                WonItem = Item.parseItem(rewardString.Trim('/').Split('/').ToList(), 9, server);
        }
        catch (IndexOutOfRangeException ex)
        {
            // An out-of-range index while reading is logged instead of thrown, and fields assigned
            // before it keep their values.
            Log.GeneralLog.writeLog("Malformed battle response: " + rewardString, LogWeight.Error,
                LogSource.RequestResponse, ex);
        }
    }

    public bool Won { get; set; }

    public int MushChange { get; }
    public double GoldChange { get; }
    public int XPChange { get; }
    public int HonorChange { get; }
    public Item WonItem { get; private set; }

    public string LocalizedResultString => Won ? Properties.Resources.gewonnen : Properties.Resources.verloren;

    public string getStandardRewardLogString(bool showMushrooms = true, bool showZero = false)
    {
        // Each line is the resource name, the localized won/lost word and the amount; amounts are
        // shown as absolute values, so a sign never appears.
        void append(StringBuilder message, string resourceName, string resourceValue)
        {
            message.AppendLine(resourceName + " " + LocalizedResultString + ": " + resourceValue);
        }

        var builder = new StringBuilder();
        if (HonorChange != 0 || showZero)
            append(builder, Properties.Resources.Ehre, Math.Abs(HonorChange).Pretty());
        if (GoldChange != 0 || showZero)
        {
            // The cast truncates toward zero, so 123.45 shows 123 gold and -123.45 also shows 123.
            append(builder, Properties.Resources.Gold, Math.Abs((long) GoldChange).Pretty());
            // Silver is the last two digits of the silver amount, so 123.45 gives 45.
            append(builder, Properties.Resources.Silber, Math.Abs((long)Math.Round(GoldChange * 100) % 100)
                                                             .Pretty());
        }

        if (XPChange != 0 || showZero)
            append(builder, Properties.Resources.XP, Math.Abs(XPChange).Pretty());

        // Mushrooms are left out whenever showMushrooms is false, even when showZero is true.
        if ((MushChange != 0 || showZero) && showMushrooms)
            append(builder, Properties.Resources.Mushrooms, Math.Abs(MushChange).Pretty());

        return builder.ToString();
    }
}
