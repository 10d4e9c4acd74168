// STUB: declaration only, to be filled
namespace TorleLix.Common;

public class SettingAttribute(string key) : Attribute { public string Key { get; } = key; }
