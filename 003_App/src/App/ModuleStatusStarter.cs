/*
 * On Linux only, runs a shared StatusReporter. It counts, for each active module, how many of its
 * submodules appear in a private dictionary of loaded submodules that is read by reflection from
 * the current module.
 */
using System.Collections;
using System.Reflection;
using App.Checks;
using App.Localization;
using TaleWorlds.ModuleManager;
using Module = TaleWorlds.MountAndBlade.Module;

namespace App;

/// <summary>
///     On Linux, reports once how many submodules of each active module were loaded.
/// </summary>
internal static class ModuleStatusStarter
{
  private const BindingFlags PrivateInstance = BindingFlags.Instance | BindingFlags.NonPublic;

  /// <summary>
  /// Looked up once by reflection. If no such field exists, this is null and CountLoadedSubModules
  /// returns null.
  /// </summary>
  private static readonly FieldInfo LoadedSubModulesField =
      typeof(Module).GetField(StringTable.CachedString577(), PrivateInstance);

  /// <summary>
  /// StatusReporter keeps its own hasRun flag, so repeated Start calls report at most once.
  /// </summary>
  private static readonly StatusReporter Reporter =
      new(CountLoadedSubModules, JsonFormatter.ToLineAction(Console.Out), Console.WriteLine);

  internal static void Start()
  {
    if (!OperatingSystem.IsLinux()) return;
    Reporter.Run();
  }

  private static IReadOnlyList<KeyValuePair<string, int>> CountLoadedSubModules()
  {
    // Returning null makes the reporter write a message instead of JSON. This also covers a field
    // value that is not an IDictionary.
    if (LoadedSubModulesField?.GetValue(Module.CurrentModule) is not IDictionary loaded) return null;

    var counts = new List<KeyValuePair<string, int>>();
    foreach (var module in ModuleHelper.GetActiveModules())
    {
      var count = 0;
      // Each submodule is tested with Contains, so a module with three submodules of which two are
      // loaded reports 2.
      foreach (var subModule in module.SubModules)
        if (loaded.Contains(subModule))
          count++;
      counts.Add(new KeyValuePair<string, int>(module.Id, count));
    }

    return counts;
  }
}
