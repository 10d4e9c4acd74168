namespace TorleLix.Common;

/// <summary>
/// Names the ini key under which a settings property is stored in its block.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SettingAttribute(string key) : Attribute
{
    public string Key { get; } = key;
}
