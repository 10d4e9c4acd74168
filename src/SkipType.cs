namespace TorleLix.Common;

/// <summary>How an adventure is ended early: None is the free finish (quest over or skip event).</summary>
public enum SkipType
{
    None = 0,
    Glass = 1,
    Mushroom = 2
}
