/*
 * Builds a ModuleGroup only from valid input: a non-blank group name and a non-empty member list.
 * Every member must be non-null, have a non-blank name and a Source, and names must be unique by
 * ordinal comparison.
 */
using App.Localization;

namespace App;

/// <summary>
///     A named, non-empty group of modules with unique names.
/// </summary>
internal sealed class ModuleGroup
{
  public string GroupName { get; set; }

  public ModuleDescriptor[] Members { get; set; }

  public static ModuleGroup Create(string groupName, IEnumerable<ModuleDescriptor> members)
  {
    if (string.IsNullOrWhiteSpace(groupName))
      throw new ArgumentException(StringTable.CachedString530(), StringTable.CachedString531());
    if (members == null) throw new ArgumentNullException(StringTable.CachedString532());

    // The sequence is materialized once, so the checks and the stored Members array see the same
    // items. Members named "a" and "A" pass, while two named "a" throw.
    var array = members.ToArray();
    if (array.Length == 0
        || array.Any(static m => m == null || string.IsNullOrWhiteSpace(m.Name) || m.Source == null)
        || array.Select(static m => m.Name).Distinct(StringComparer.Ordinal).Count() != array.Length)
      throw new ArgumentException(StringTable.CachedString533(), StringTable.CachedString532());

    var group = new ModuleGroup();
    group.GroupName = groupName;
    group.Members = array;
    return group;
  }
}
