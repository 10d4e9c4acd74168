namespace TorleLix.Common;

/// <summary>What the character is busy with (own save, field 45).</summary>
public enum ActionType
{
    None = 0,
    Work = 1,
    Quest = 2,
    Expedition = 3
}
