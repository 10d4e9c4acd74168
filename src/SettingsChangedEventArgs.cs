namespace TorleLix.Common;

/// <summary>
/// A setting got a new value: its block, ini key and the new text.
/// </summary>
public class SettingsChangedEventArgs(string block, string key, string value) : EventArgs
{
    public string Block { get; } = block;
    public string Key { get; } = key;
    public string Value { get; } = value;
}
