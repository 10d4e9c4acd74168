using System.Globalization;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace TorleLix.Common;

/// <summary>
/// Base of the settings classes. Each property carrying [Setting("KEY")] is stored under KEY in the
/// IniFile section named by the block. Values are text: booleans "1"/"0", enums by name (flags as
/// "Wood, Stone"), time spans "hh:mm:ss" (a plain number is milliseconds), dates
/// "yyyy-MM-dd HH:mm:ss", numbers in invariant culture, lists comma-separated. A missing or
/// unreadable value gives the property's default.
/// </summary>
public abstract class SettingBase
{
    protected readonly string _blockname;

    /// <summary>Property name -> ini key, from the [Setting] attributes.</summary>
    protected readonly Dictionary<string, string> _propertyKeyMap;

    private readonly PropertyInfo[] _settingProperties;

    /// <param name="block">The ini section holding the values.</param>
    /// <param name="createBlock">Adds the section to the ini now if it does not exist.</param>
    /// <param name="properties">The properties of the concrete class; those with [Setting] are stored.</param>
    protected SettingBase(string block, bool createBlock, PropertyInfo[] properties)
    {
        _blockname = block;
        _settingProperties = properties.Where(p => p.GetCustomAttribute<SettingAttribute>() != null).ToArray();
        _propertyKeyMap = _settingProperties.ToDictionary(p => p.Name, p => p.GetCustomAttribute<SettingAttribute>()!.Key);
        if (createBlock)
            IniFile.Instance.AddSection(block);
    }

    public event EventHandler<SettingsChangedEventArgs> OnChanged;

    public string Block => _blockname;

    public virtual string this[string key]
    {
        get => GetValue(_blockname, key);
        set => changeValue(_blockname, key, value);
    }

    public string GetValue(string block, string key)
    {
        return IniFile.Instance.GetSection(block)?.GetKey(key)?.Value;
    }

    /// <summary>Stores the text, requests a save and raises OnChanged, unless the value is unchanged.</summary>
    public void changeValue(string block, string key, string value)
    {
        value ??= "";
        if (GetValue(block, key) == value)
            return;
        IniFile.Instance.SetValue(block, key, value);
        IniFile.Instance.RequestSave();
        OnChanged?.Invoke(this, new SettingsChangedEventArgs());
    }

    /// <summary>The stored values as "KEY=value" lines, with [SensitiveUserData] values masked.</summary>
    public string Anonymize()
    {
        var sb = new StringBuilder();
        foreach (var p in _settingProperties)
        {
            var key = _propertyKeyMap[p.Name];
            var value = this[key];
            if (!string.IsNullOrEmpty(value) && p.GetCustomAttribute<SensitiveUserDataAttribute>() != null)
                value = "***";
            sb.Append(key).Append('=').AppendLine(value);
        }
        return sb.ToString();
    }

    protected string KeyOf(string property) => _propertyKeyMap[property];

    /// <summary>The value of the calling setting property, or <paramref name="defaultValue"/>.</summary>
    protected T Get<T>(T defaultValue, [CallerMemberName] string property = "")
    {
        var text = GetValue(_blockname, KeyOf(property));
        if (text == null)
            return defaultValue;
        try
        {
            return (T)Parse(typeof(T), text.Trim());
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or InvalidCastException)
        {
            return defaultValue;
        }
    }

    protected void Set<T>(T value, [CallerMemberName] string property = "")
    {
        changeValue(_blockname, KeyOf(property), Format(value));
    }

    /// <summary>A comma-separated list of enum names; unknown names are skipped.</summary>
    protected List<T> GetEnums<T>(IEnumerable<T> defaultValue, [CallerMemberName] string property = "") where T : struct, Enum
    {
        var text = GetValue(_blockname, KeyOf(property));
        if (text == null)
            return defaultValue.ToList();
        return SplitList(text).Select(s => Enum.TryParse<T>(s, true, out var e) ? (T?)e : null)
                              .OfType<T>().ToList();
    }

    protected void SetEnums<T>(IEnumerable<T> values, [CallerMemberName] string property = "") where T : struct, Enum
    {
        changeValue(_blockname, KeyOf(property), string.Join(",", values ?? []));
    }

    protected static string[] SplitList(string text)
    {
        return text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    private static object Parse(Type type, string text)
    {
        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
            return text.Length == 0 ? null : Parse(underlying, text);
        if (type == typeof(string))
            return text;
        if (type == typeof(string[]))
            return SplitList(text);
        if (type == typeof(bool))
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        if (type == typeof(TimeSpan))
            return int.TryParse(text, out var ms) ? TimeSpan.FromMilliseconds(ms) : TimeSpan.Parse(text, CultureInfo.InvariantCulture);
        if (type == typeof(DateTime))
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        if (type == typeof(BigInteger))
            return BigInteger.Parse(text, CultureInfo.InvariantCulture);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static string Format(object value)
    {
        return value switch
        {
            null => "",
            bool b => b ? "1" : "0",
            TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            string s => s,
            IEnumerable<string> list => string.Join(",", list),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }
}
