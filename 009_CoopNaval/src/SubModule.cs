using HarmonyLib;
using TaleWorlds.MountAndBlade;

namespace Coop.Naval;

/// <summary>
/// Applies the "NavalPatches" category of this assembly when the engine loads the module.
/// </summary>
public sealed class SubModule : MBSubModuleBase
{
    protected override void OnSubModuleLoad()
    {
        base.OnSubModuleLoad();
        var harmony = new Harmony("coop.naval");
        harmony.PatchCategory(typeof(SubModule).Assembly, "NavalPatches");
        Console.WriteLine($"[CoopNaval] {harmony.GetPatchedMethods().Count()} naval methods patched");
    }
}
