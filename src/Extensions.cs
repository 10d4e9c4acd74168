using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
///     Extension methods shared by the whole program.
/// </summary>
public static class Extensions
{
    private static readonly Random Rnd = new();

    /// <summary>A number with group separators, e.g. 1234567 gives "1,234,567".</summary>
    public static string Pretty(this long value) => value.ToString("#,0", CultureInfo.CurrentCulture);

    public static string Pretty(this int value) => ((long)value).Pretty();

    public static string Pretty(this double value) => value.ToString("#,0.##", CultureInfo.CurrentCulture);

    public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

    public static DateTime AddMinutesRandom(this DateTime time, int min, int max) => time.AddMinutes(Rnd.Next(min, max + 1));

    public static DateTime AddHoursRandom(this DateTime time, int min, int max) => time.AddHours(Rnd.Next(min, max + 1));

    public static DateTime AddSecondsRandom(this DateTime time, int min, int max) => time.AddSeconds(Rnd.Next(min, max + 1));

    public static int ConvertToInt32(this string value) => SFTools.ConvertToInt32(value);

    public static long ConvertToInt64(this string value) => SFTools.ConvertToInt64(value);

    public static List<string> MakeList(this string value, bool skipEmptyEntries = false) => SFTools.MakeList(value, skipEmptyEntries);

    public static List<long> MakeLongList(this string value) => SFTools.MakeLongList(value);

    public static string GetSFDecString(this string value) => SFTools.GetSFDecString(value);

    public static DateTime TimeReturnUnix2DateUtc(this long seconds) => SFTools.TimeReturnUnix2DateUtc(seconds);

    public static DateTime TimeReturnUnix2DateUtc(this int seconds) => SFTools.TimeReturnUnix2DateUtc(seconds);

    public static string ToString<T>(this IEnumerable<T> values, char separator) => string.Join(separator, values);

    /// <summary>The single flags that are set in a [Flags] value (a zero member is never returned).</summary>
    public static IEnumerable<Enum> GetFlags(this Enum value) =>
        Enum.GetValues(value.GetType()).Cast<Enum>().Where(flag => Convert.ToInt64(flag) != 0 && value.HasFlag(flag));

    public static int AsInteger<TEnum>(this TEnum value) where TEnum : struct, Enum => Convert.ToInt32(value);

    /// <summary>The text that Resources holds under the member's name, or the name itself.</summary>
    public static string ToLocalizedString(this Enum value) =>
        Resources.ResourceManager.GetString(value.ToString()) ?? value.ToString();

    public static IOrderedEnumerable<T> ThenBy<T, TKey>(this IOrderedEnumerable<T> source, Func<T, TKey> keySelector, bool descending) =>
        descending ? source.ThenByDescending(keySelector) : source.ThenBy(keySelector);

    /// <summary>
    ///     The value under <paramref name="key"/> of a JSON object, converted to T; enums are read from
    ///     their numbers. A missing key or null gives <paramref name="defaultValue"/>.
    /// </summary>
    public static T Get<T>(this JsonNode node, string key, T defaultValue = default)
    {
        var value = node[key];
        if (value is null)
            return defaultValue;
        if (value is T typed)
            return typed;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type.IsEnum)
            return (T)Enum.ToObject(type, value.GetValue<long>());
        return (T)Convert.ChangeType(value.ToString(), type, CultureInfo.InvariantCulture);
    }

    public static void InvokeEvent(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs args) =>
        BaseProgram.InvokeEvent(handler, sender, args);

    /// <summary>Routes the handler through the proxy that GlobalSettings names, if any.</summary>
    public static void SetProxy(this HttpClientHandler handler)
    {
        var proxy = GlobalSettings.Settings.Proxy;
        if (string.IsNullOrWhiteSpace(proxy))
            return;
        handler.Proxy = new WebProxy(proxy)
        {
            Credentials = string.IsNullOrEmpty(GlobalSettings.Settings.ProxyUser)
                ? null
                : new NetworkCredential(GlobalSettings.Settings.ProxyUser, GlobalSettings.Settings.ProxyPasswd)
        };
        handler.UseProxy = true;
    }

    /// <summary>Type, message and stack trace of an exception and of each inner exception.</summary>
    public static string getExceptionDetails(this Exception ex)
    {
        var sb = new StringBuilder();
        for (var e = ex; e != null; e = e.InnerException)
        {
            sb.AppendLine($"{e.GetType().FullName}: {e.Message}");
            sb.AppendLine(e.StackTrace);
        }

        return sb.ToString();
    }
}
