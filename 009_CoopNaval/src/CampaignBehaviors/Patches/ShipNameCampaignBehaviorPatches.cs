/*
 * Lets ship naming on ship owner change run only where ModInformation.IsServer is true. Elsewhere
 * the prefix returns false.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(ShipNameCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class ShipNameCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(ShipNameCampaignBehavior.OnShipOwnerChanged))]
    [HarmonyPrefix]
    public static bool OnShipOwnerChangedPrefix()
    {
        return ModInformation.IsServer;
    }
}
