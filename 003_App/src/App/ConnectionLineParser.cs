/*
 * Splits a line into a digits-only id and a single-token value around a marker string, and filters
 * sequences by selected key strings, falling back to a case-insensitive match on a second selector
 * when no key matches exactly.
 */
using App.Localization;

namespace App;

/// <summary>
///     Parses connection lines made of a numeric id followed by a connection marker and a value, and filters
///     items by key, or by key and value.
/// </summary>
internal static class ConnectionLineParser
{
  private const string ConnectionMarker = " conn=";

  internal static bool TryParseConnLine(string line, out string id, out string connection)
  {
    id = null;
    connection = null;
    // A null line yields -1 here. Index 0 means the marker starts the line with an empty id, so it
    // is rejected as well, and the id always has at least one character.
    var index = line?.IndexOf(StringTable.CachedString615(), StringComparison.Ordinal) ?? -1;
    if (index <= 0) return false;

    var idPart = line.Substring(0, index);
    var remainder = line.Substring(index + StringTable.CachedString615().Length);

    // Only ASCII digits pass: "12" is accepted, while "1a" or "-3" is rejected.
    foreach (var c in idPart)
      if (c is < '0' or > '9')
        return false;

    // The value must be non-empty and hold no space, so a value such as "a b" fails.
    if (remainder.Length == 0 || remainder.IndexOf(' ') >= 0) return false;

    id = idPart;
    connection = remainder;
    return true;
  }

  internal static List<T> FilterByKeyAndValue<T>(IEnumerable<T> items, Func<T, string> keySelector,
      Func<T, string> valueSelector, string key, string value)
  {
    var filtered = new List<T>();
    // Both selectors are compared with ordinal ==, so a null key matches only items whose key
    // selector returns null.
    foreach (var item in items)
      if (keySelector(item) == key && valueSelector(item) == value)
        filtered.Add(item);
    return filtered;
  }

  internal static List<T> FilterByKey<T>(IEnumerable<T> items, Func<T, string> keySelector,
      Func<T, string> fallbackSelector, string key)
  {
    var filtered = new List<T>();
    var fallbackMatches = new List<T>();
    foreach (var item in items)
    {
      if (keySelector(item) == key)
      {
        filtered.Add(item);
        continue;
      }

      var fallback = fallbackSelector(item);
      if (fallback is not null && string.Equals(fallback, key, StringComparison.OrdinalIgnoreCase))
        fallbackMatches.Add(item);
    }

    // Exact key matches win outright. Fallback matches, which skip null and ignore case, are
    // returned only when no item matched the key exactly; with no match of either kind the result
    // is an empty list.
    return filtered.Count > 0 ? filtered : fallbackMatches;
  }
}
