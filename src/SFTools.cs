using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace TorleLix.Common;

/// <summary>
///     Helpers for the game's reply data: '/'-separated lists of numbers and escaped text, unix
///     times, and random pauses between actions.
/// </summary>
public static class SFTools
{
    private static readonly Random Rnd = new();

    public static List<string> MakeList(string rawData, bool skipEmptyRawDataEntries = false) =>
        BaseResponse.MakeList(rawData, skipEmptyRawDataEntries);

    public static List<int> MakeIntList(string rawData) => MakeList(rawData, true).Select(s => ConvertToInt32(s)).ToList();

    public static List<long> MakeLongList(string rawData) => MakeList(rawData, true).Select(s => ConvertToInt64(s)).ToList();

    public static int ConvertToInt32(string value, int defaultValue = 0, bool logError = false) =>
        (int)ConvertToInt64(value, defaultValue, logError);

    /// <summary>The number in <paramref name="value"/>, or <paramref name="defaultValue"/> if it is none.</summary>
    public static long ConvertToInt64(string value, long defaultValue = 0, bool logError = false)
    {
        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            return result;
        if (logError)
            Log.GeneralLog.Debug($"'{value}' is not a number", LogSource.Core);
        return defaultValue;
    }

    public static BigInteger ConvertToBigInt(string value) =>
        BigInteger.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : BigInteger.Zero;

    /// <summary>The low 16 bits of a number that packs two values.</summary>
    public static int LowerBits(string value) => BaseResponse.LowerBits(value);

    /// <summary>The next 16 bits of a number that packs two values.</summary>
    public static int UpperBits(string value) => (int)((ConvertToInt64(value) >> 16) & 0xffff);

    /// <summary>
    ///     Text from the server escapes the characters that separate its data: $b line break,
    ///     $s '/', $c ':', $a '&amp;', $p '%', $q '"', $r '#'.
    /// </summary>
    public static string GetSFDecString(string value) =>
        value.Replace("$b", Environment.NewLine).Replace("$s", "/").Replace("$c", ":").Replace("$a", "&")
             .Replace("$p", "%").Replace("$q", "\"").Replace("$r", "#");

    public static string GetSHA1(string value) =>
        Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(value)));

    public static DateTime TimeReturnUnix2DateUtc(long seconds) => DateTime.UnixEpoch.AddSeconds(seconds);

    public static long TimeReturnDateUtcToUnix(DateTime time) => (long)(time - DateTime.UnixEpoch).TotalSeconds;

    /// <summary>Seconds as minutes and seconds, e.g. 754 gives "12:34".</summary>
    public static string sectomin(long seconds) => $"{seconds / 60}:{seconds % 60:00}";

    public static void SleepRandom(int minMs, int maxMs) =>
        Thread.Sleep(Rnd.Next(Math.Min(minMs, maxMs), Math.Max(minMs, maxMs) + 1));

    public static void SleepRandomSeconds(int min, int max) => SleepRandom(min * 1000, max * 1000);
}
