/*
 * Lets the naval initialization behaviour's OnAfterSessionLaunched run only where
 * ModInformation.IsServer is true. Elsewhere the prefix returns false and Harmony skips the
 * original.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalInitializationCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalInitializationCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(NavalInitializationCampaignBehavior.OnAfterSessionLaunched))]
    [HarmonyPrefix]
    public static bool OnAfterSessionLaunchedPrefix()
    {
        return ModInformation.IsServer;
    }
}
