/*
 * Builds a status line by reading three listed properties from an object by reflection. For each
 * public instance property holding a bool or an int, it appends name=value after a table prefix.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using App.Localization;

namespace App;

/// <summary>
///     Formats one status line from the public boolean and integer properties of an object.
/// </summary>
internal static class PropertyLineFormatter
{
  private static readonly string[] PropertyNames =
  {
    StringTable.CachedString574(), StringTable.CachedString575(), StringTable.CachedString576()
  };

  internal static string FormatProperties(object value)
  {
    var sb = new StringBuilder(StringTable.CachedString573());
    foreach (var name in PropertyNames)
    {
      // The property looked up is the listed name with its first letter uppercased, while the line
      // shows the name as listed. A null object or a missing property adds nothing.
      var property = value?.GetType().GetProperty(char.ToUpperInvariant(name[0]) + name.Substring(1),
          BindingFlags.Instance | BindingFlags.Public);
      var propertyValue = property?.GetValue(value);
      if (propertyValue is bool flag)
        sb.Append(' ').Append(name).Append('=')
            .Append(flag ? StringTable.CachedString540() : StringTable.CachedString539());
      else if (propertyValue is int number)
        sb.Append(' ').Append(name).Append('=').Append(number.ToString(CultureInfo.InvariantCulture));
    }

    return sb.ToString();
  }
}
