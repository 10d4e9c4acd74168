/*
 * Gives content-based equality and hashing for dictionaries. Two dictionaries are equal when they
 * have the same count and every key of one maps to an equal value in the other. A null dictionary
 * adds nothing to a hash.
 */
namespace TorleLix.Common;

public class DictionaryUtils
{
    public static bool DictionaryEquals<TKey, TVal>(Dictionary<TKey, TVal>? a, Dictionary<TKey, TVal>? b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a == null || b == null || a.Count != b.Count)
        {
            return false;
        }
        foreach (var kv in a)
        {
            if (!b.TryGetValue(kv.Key, out var val))
            {
                return false;
            }

            if (!EqualityComparer<TVal>.Default.Equals(val, kv.Value))
            {
                return false;
            }
        }
        return true;
    }

    public static void AddDictionaryToHash<TKey, TVal>(Dictionary<TKey, TVal>? dict,
                                                       ref HashCode hash) where TKey : notnull
    {
        if (dict == null)
        {
            return;
        }
        // Entries are added in key order so that equal content gives the same hash whatever the
        // insertion order, using TKey's default comparer.
        foreach (var kv in dict.OrderBy(kv => kv.Key))
        {
            hash.Add(kv.Key);
            hash.Add(kv.Value);
        }
    }
}
