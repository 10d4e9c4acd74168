namespace TorleLix.Common;

/// <summary>An entry of Settings.PreferPriority: a quest preference and its display name.</summary>
public sealed record PreferPriorityItem(PreferMode PrefMode)
{
    public string Name => PrefMode.ToLocalizedString();
}

/// <summary>An entry of Settings.ExpeditionTypePriority: a wanted expedition target.</summary>
public sealed record ExpeditionTypePriorityItem(ExpeditionThing ExpeditionThing);

/// <summary>An entry of Settings.ExpeditionItemPriority: a wanted halftime reward.</summary>
public sealed record ExpeditionItemPriorityItem(RewardType RewardType);
