/*
 * Replaces three port menu hooks of the naval transition behaviour. The wait-here condition is
 * forced to false. Setting sail and repairing ships no longer act locally: each publishes a
 * request message for the main party and skips the original. These patches have no server or
 * client check, so they apply on every machine.
 */
using Common.Messaging;
using Coop.Naval.CampaignBehaviors.Messages;
using GameInterface.Policies;
using GameInterface.Services.MobileParties.Messages.Behavior;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalTransitionCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalTransitionCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(NavalTransitionCampaignBehavior.wait_here_on_condition))]
    [HarmonyPostfix]
    public static void WaitHereOnConditionPostfix(ref bool __result)
    {
        // A postfix that overwrites whatever the original computed, so this condition always
        // reports false.
        __result = false;
    }

    [HarmonyPatch(nameof(NavalTransitionCampaignBehavior.set_sail_consequence))]
    [HarmonyPrefix]
    public static bool SetSailConsequencePrefix()
    {
        MobileParty party = MobileParty.MainParty;
        // Leaving by sea is sent as an EndSettlementEncounterAttempted with
        // SettlementLeaveType.Sea instead of letting the menu end the encounter directly.
        MessageBroker.Instance.Publish(party, new EndSettlementEncounterAttempted(party, SettlementLeaveType.Sea));
        return false;
    }

    [HarmonyPatch(nameof(NavalTransitionCampaignBehavior.repair_ships_consequence))]
    [HarmonyPrefix]
    public static bool RepairShipsConsequencePrefix(NavalTransitionCampaignBehavior __instance, MenuCallbackArgs args)
    {
        // The repair request names the main party and Settlement.CurrentSettlement as the port.
        var message = new RequestRepairShipsAtPort(MobileParty.MainParty, Settlement.CurrentSettlement);
        MessageBroker.Instance.Publish<RequestRepairShipsAtPort>(__instance, message);
        return false;
    }
}
