/*
 * Limits ship repair to the server and leaves player parties out of its daily and settlement-entry
 * handling. Ship destruction handling runs only on the server.
 */
using Common;
using GameInterface.Services.MobileParties.Extensions;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Party;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(ShipRepairCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class ShipRepairCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(ShipRepairCampaignBehavior.DailyTickParty))]
    [HarmonyPrefix]
    public static bool DailyTickPartyPrefix(MobileParty mobileParty)
    {
        if(ModInformation.IsClient)
            return false;
        
        // On the server, the original runs for a null party or a non-player party. Player parties
        // are always skipped here and in OnAfterSettlementEnterPrefix.
        return mobileParty == null || !mobileParty.IsPlayerParty();
    }

    [HarmonyPatch(nameof(ShipRepairCampaignBehavior.OnAfterSettlementEnter))]
    [HarmonyPrefix]
    public static bool OnAfterSettlementEnterPrefix(MobileParty mobileParty)
    {
        if(ModInformation.IsClient)
            return false;
        
        return mobileParty == null || !mobileParty.IsPlayerParty();
    }

    [HarmonyPatch(nameof(ShipRepairCampaignBehavior.OnShipDestroyed))]
    [HarmonyPrefix]
    public static bool OnShipDestroyedPrefix()
    {
        return ModInformation.IsServer;
    }
}
