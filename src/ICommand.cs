namespace TorleLix.Common;

/// <summary>
/// A request to the game server; CommandString() is its wire text (see Command).
/// </summary>
public interface ICommand
{
    string CommandString();
}
