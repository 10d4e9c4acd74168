/*
 * Compares with the type's own Equals and GetHashCode; a null x or obj throws.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;

public class EqualsComparer<T> : IEqualityComparer<T>
{
    public bool Equals(T x, T y)
    {
        return x.Equals(y);
    }

    public int GetHashCode(T obj)
    {
        return obj.GetHashCode();
    }
}
