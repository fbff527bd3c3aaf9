using App;

namespace DedicatedServer
{
    /// <summary>The host assembly's own patches, those declared with Harmony's attributes.</summary>
    internal static class HostPatches
    {
        internal static void Apply()
        {
            HarmonyBootstrap.GetInstance().PatchAll(typeof(HostPatches).Assembly);
        }
    }
}
