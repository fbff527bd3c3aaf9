/*
 * Lets the sea damage behaviour's hourly party tick run only where ModInformation.IsServer is
 * true. Elsewhere the prefix returns false.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(SeaDamageCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class SeaDamageCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(SeaDamageCampaignBehavior.HourlyTickParty))]
    [HarmonyPrefix]
    public static bool HourlyTickPartyPrefix()
    {
        return ModInformation.IsServer;
    }
}
