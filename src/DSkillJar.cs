namespace TorleLix.Common;

/// <summary>
/// Five attribute numbers (totals or bonus factors such as 0.25) in the order Strength, Dexterity,
/// Intelligence, Endurance, Luck.
/// </summary>
public readonly record struct DSkillJar(double Strength, double Dexterity, double Intelligence, double Endurance, double Luck)
{
    public static readonly DSkillJar Empty = default;
}
