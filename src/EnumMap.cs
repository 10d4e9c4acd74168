/*
 * Stores one value per enum member in an array ordered like Enum.GetValues, so enumeration pairs
 * each key with its slot. The static constructor takes the first key's integer as OFFSET. It drops
 * back to the int.MinValue sentinel as soon as a later key differs from OFFSET plus one. The
 * sentinel switches index lookup from subtraction to a linear search of KEYS.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class EnumMap<TEnum, TValue> : IEnumerable<(TEnum, TValue)>
    where TEnum : unmanaged, Enum
{
    private const int MIN_VALUE = int.MinValue;

    private static readonly int OFFSET;

    private static readonly TEnum[] KEYS;

    public TValue[] Values { get; } = new TValue[KEYS.Length];

    static EnumMap()
    {
        OFFSET = MIN_VALUE;
        KEYS = Enum.GetValues<TEnum>();

        foreach (var (i, key) in KEYS.Index())
        {
            var k = key.AsInteger();
            if (i == 0)
                OFFSET = k;
            else if (OFFSET + 1 != k)
            {
                OFFSET = MIN_VALUE;
                return;
            }
        }
    }

    public EnumMap()
    {
    }

    public EnumMap(TValue defaultValue) : this()
    {
        for (var i = 0; i < Values.Length; i++) Values[i] = defaultValue;
    }


    public TValue this[TEnum key]
    {
        get => Values[getIndex(key)];
        set => Values[getIndex(key)] = value;
    }

    public int Length => Values.Length;

    public IEnumerator<(TEnum, TValue)> GetEnumerator()
    {
        for (var i = 0; i < Values.Length; i++)
            yield return (KEYS[i], Values[i]);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// A key the search does not find gives -1, and the indexer then throws.
    /// </summary>
    private static int getIndex(TEnum key) => OFFSET == MIN_VALUE ? Array.FindIndex(KEYS, x => Equals(x, key)) : (key.AsInteger() - OFFSET);
}
