/*
 * Makes arrays usable as dictionary or set keys by content: equal means same length and pairwise
 * default-equal elements, or both null.
 */
namespace TorleLix.Common;

public class ArrayComparer<T> : IEqualityComparer<T[]>
{
    public bool Equals(T[]? x, T[]? y)
    {
        if (x == null || y == null)
        {
            return x == y; // both must be null
        }

        if (x.Length != y.Length)
        {
            return false;
        }

        var comparer = EqualityComparer<T>.Default;
        for (int i = 0, len = x.Length; i < len; i++)
        {
            if (!comparer.Equals(x[i], y[i]))
            {
                return false;
            }
        }
        return true;
    }

    public int GetHashCode(T[] obj)
    {
        // XOR ignores order, so [1,2] and [2,1] hash alike, and null elements add 0.
        return obj.Aggregate(0, (hash, element) => hash ^ (element?.GetHashCode() ?? 0));
    }
}
