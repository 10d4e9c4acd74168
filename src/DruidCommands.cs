
/*
 * Command records that carry a chosen mask or instrument type with a fixed command type.
 */
namespace TorleLix.Common {
    public sealed record ChangeDruidMaskCommand(DruidMaskType Type) : Command(CommandTypes.UpgradeDruidMask, "");
    public sealed record ChangeBardInstrumentCommand(BardInstrumentType Type) : Command(CommandTypes.UpgradeBardInstrument, "");
}
