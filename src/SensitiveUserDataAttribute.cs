namespace TorleLix.Common;

/// <summary>
/// Marks a setting whose value is personal (names, passwords, tokens): Anonymize() masks it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SensitiveUserDataAttribute : Attribute;
