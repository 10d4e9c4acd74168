/*
 * Wraps a fortress building type so ToString shows its localized name, while equality, hashing and
 * the two implicit conversions all follow the wrapped type.
 */
using TorleLix.Common;


namespace TorleLix.Common;
public class LocalizedFortressBuildingType(FortressBuildingType t)
{
    private readonly FortressBuildingType _type = t;
    /// <summary>
    /// Equal to another wrapper or to a bare type with the same value; anything else, null
    /// included, is unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is LocalizedFortressBuildingType)
            return _type.Equals((obj as LocalizedFortressBuildingType)._type);
        else if (obj is FortressBuildingType)
            return _type.Equals((FortressBuildingType)obj);
        else
            return false;
    }
    public override string ToString() => FortressBuilding.GetBuildingName(_type);
    public override int GetHashCode() => _type.GetHashCode();

    public static implicit operator FortressBuildingType(LocalizedFortressBuildingType v) => v._type;

    public static implicit operator LocalizedFortressBuildingType(FortressBuildingType t) => new(t);
}
