/*
 * Plain data holder for one offered expedition, filled by ExpeditionsEvent.updateAvailable; every
 * property must be set at initialization.
 */
namespace TorleLix.Common;

public sealed class AvailableExpedition
{
    public required ExpeditionThing Target { get; set; }
    public required int AluSec { get; set; }
    public required QuestLocation Location1 { get; set; }
    public required QuestLocation Location2 { get; set; }
    public required ExpeditionSpecial Special { get; set; }
}
