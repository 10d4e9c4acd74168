/*
 * Wraps a DungeonType so its text form is the localized string from ToLocalizedString. Equality
 * and hashing follow the wrapped value, and implicit conversions let the wrapper stand in for the
 * enum in both directions.
 */
using System.Text.Json.Serialization;

namespace TorleLix.Common;

public class LocalizedDungeonType
{
	[JsonIgnore]
	private readonly DungeonType _type;

	public LocalizedDungeonType(DungeonType t)
	{
		_type = t;
	}

	public override bool Equals(object obj)
	{
		// Equal to another wrapper or to a bare DungeonType holding the same value.
		return obj is LocalizedDungeonType other ?
			_type.Equals(other._type) :
			obj is DungeonType type && _type.Equals(type);
	}
	public override string ToString()
	{
		return _type.ToLocalizedString();
	}

	public override int GetHashCode()
	{
		return _type.GetHashCode();
	}

	public static implicit operator DungeonType(LocalizedDungeonType v)
	{
		return v._type;
	}

	public static implicit operator LocalizedDungeonType(DungeonType t)
	{
		return new LocalizedDungeonType(t);
	}
}
