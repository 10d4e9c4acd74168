/*
 * Wraps an underworld building type so ToString shows its localized name, while equality, hashing
 * and both implicit conversions follow the wrapped type.
 */
using TorleLix.Common;


namespace TorleLix.Common;
public class LocalizedUnderworldBuildingType(UnderworldBuildingType t)
{
    private readonly UnderworldBuildingType _type = t;

    public override string ToString() => UnderworldBuilding.GetBuildingName(_type);
    public override bool Equals(object obj)
    {
        if (obj is LocalizedUnderworldBuildingType l)
            return _type.Equals(l._type);
        else if (obj is UnderworldBuildingType)
            return _type.Equals((UnderworldBuildingType)obj);
        else
            return false;
    }
    /// <summary>
    /// Hashes only the wrapped type, consistent with Equals, so two wrappers of one type produce
    /// the same hash.
    /// </summary>
    public override int GetHashCode() => _type.GetHashCode();

    public static implicit operator UnderworldBuildingType(LocalizedUnderworldBuildingType v) => v._type;

    public static implicit operator LocalizedUnderworldBuildingType(UnderworldBuildingType t) => new(t);
}
