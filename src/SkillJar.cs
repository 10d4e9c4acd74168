namespace TorleLix.Common;

/// <summary>Five whole attribute values in the order Strength, Dexterity, Intelligence, Endurance, Luck.</summary>
public readonly record struct SkillJar(long Strength, long Dexterity, long Intelligence, long Endurance, long Luck)
{
    /// <summary>
    /// All five values are 0.
    /// </summary>
    public static readonly SkillJar Empty = default;

    /// <summary>
    /// Any other value, including an undefined Skilltype, reads Luck.
    /// </summary>
    public long this[Skilltype type] => type switch
    {
        Skilltype.Strength => Strength,
        Skilltype.Dexterity => Dexterity,
        Skilltype.Intelligence => Intelligence,
        Skilltype.Endurance => Endurance,
        _ => Luck
    };

    public static explicit operator SkillJar(DSkillJar d) =>
        new((long)d.Strength, (long)d.Dexterity, (long)d.Intelligence, (long)d.Endurance, (long)d.Luck);
}
