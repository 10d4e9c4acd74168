namespace TorleLix.Common;

/// <summary>Smart tavern mode: First is taken while its ratio beats the average, else Alternate.</summary>
public sealed record SmartType(TavernMode First, TavernMode Alternate);
