using System.Collections.ObjectModel;

namespace TorleLix.Common;

/// <summary>A read-only view of a list that callers get instead of the list itself.</summary>
public class ReadOnlyList<T>(List<T> list) : ReadOnlyCollection<T>(list);
