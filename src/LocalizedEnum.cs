/*
 * Generic wrapper for any enum value that compares and hashes like the value itself and converts
 * to and from it implicitly. It keeps the default ToString and hands the value back through
 * GetEnum.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace TorleLix.Common;

public sealed class LocalizedEnum<T> where T : struct, Enum
{
	[JsonIgnore]
	private readonly T _type;

	public LocalizedEnum(T t)
	{
		_type = t;
	}

	public override bool Equals(object obj)
	{
		return obj is LocalizedEnum<T> other ?
			_type.Equals(other._type) :
			obj is T type && _type.Equals(type);
	}

	public T GetEnum()
	{
		return _type;
	}

	public override int GetHashCode()
	{
		return _type.GetHashCode();
	}

	public static implicit operator T(LocalizedEnum<T> v)
	{
		return v._type;
	}

	public static implicit operator LocalizedEnum<T>(T t)
	{
		return new LocalizedEnum<T>(t);
	}
}
