namespace App;

/// <summary>
///     One module entry: its name, whether it is enabled or required, and its version.
/// </summary>
internal sealed class ModuleDescriptor
{
  public string Name { get; set; }

  public bool IsEnabled { get; set; }

  public bool IsRequired { get; set; }

  /// <summary>
  /// Must be non-null, or ModuleGroup.Create rejects the entry.
  /// </summary>
  public VersionInfo Source { get; set; }
}
