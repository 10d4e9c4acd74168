namespace TorleLix.Common;

/// <summary>A setting got a new value.</summary>
public class SettingsChangedEventArgs : EventArgs;
