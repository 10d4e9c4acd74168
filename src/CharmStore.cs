using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>The magic shop (reply key "storeitemsfidget").</summary>
public sealed class CharmStore : Shop
{
    public CharmStore(Account acc, List<string> data) : base(acc, data)
    {
    }

    public override int ShopNumber => 4;

    public override string ToString() => Resources.Zauberladen;
}
