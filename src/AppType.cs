namespace TorleLix.Common;

/// <summary>The kind of host that starts BaseProgram.</summary>
public enum AppType
{
    WinForm,
    Console
}
