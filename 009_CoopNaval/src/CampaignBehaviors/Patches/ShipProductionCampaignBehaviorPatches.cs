/*
 * Limits ship production to the server. The daily town tick and the handlers for ship creation,
 * destruction and owner change each have a prefix returning ModInformation.IsServer. Where that
 * flag is false, Harmony skips the original, so none of these update production state on that
 * machine.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(ShipProductionCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class ShipProductionCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(ShipProductionCampaignBehavior.DailyTickTown))]
    [HarmonyPrefix]
    public static bool DailyTickTownPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(ShipProductionCampaignBehavior.OnShipCreated))]
    [HarmonyPrefix]
    public static bool OnShipCreatedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(ShipProductionCampaignBehavior.OnShipDestroyed))]
    [HarmonyPrefix]
    public static bool OnShipDestroyedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(ShipProductionCampaignBehavior.OnShipOwnerChanged))]
    [HarmonyPrefix]
    public static bool OnShipOwnerChangedPrefix()
    {
        return ModInformation.IsServer;
    }
}
