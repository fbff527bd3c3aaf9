// Stand-in for the coop adapter mod's (CoopModPatch.dll) module entry, which the engine creates when it loads the mod.
using TaleWorlds.MountAndBlade;

namespace CoopModPatch
{
    public sealed class SubModule : MBSubModuleBase
    {
    }
}
