/*
 * Turns off naval incidents on every machine. The prefix on TryInvokeIncident always returns
 * false, so Harmony never runs the original method, whether on a server or a client.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalIncidentsCampaignBehaviour))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalIncidentsCampaignBehaviourPatches
{
    [HarmonyPatch(nameof(NavalIncidentsCampaignBehaviour.TryInvokeIncident))]
    [HarmonyPrefix]
    public static bool TryInvokeIncidentPrefix()
    {
        return false;
    }
}
