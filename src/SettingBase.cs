// STUB: declaration only, to be filled
namespace TorleLix.Common;

public abstract class SettingBase { public virtual string this[string key] { get => null; set { } } }
