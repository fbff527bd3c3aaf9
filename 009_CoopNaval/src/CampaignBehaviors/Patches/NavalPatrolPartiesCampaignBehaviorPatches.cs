/*
 * Makes the naval patrol behaviour run on the server only and reports each change in a
 * settlement's patrol state. For DailyTickSettlement, the prefix records the settlement's queue
 * flag, queue time and patrol party before the original runs. The postfix reads them again
 * afterwards and publishes a NavalPatrolSettlementChanged message only if something changed. Party
 * destruction runs on the server, and the postfix then publishes the home settlement's fresh
 * state. Both postfixes read through GetSettlementState, so the before and after snapshots are
 * built the same way.
 */
using Common;
using Common.Messaging;
using Coop.Naval.CampaignBehaviors.Messages;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalPatrolPartiesCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalPatrolPartiesCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.DailyTickSettlement))]
    [HarmonyPrefix]
    public static bool DailyTickSettlementPrefix(NavalPatrolPartiesCampaignBehavior __instance, Settlement settlement, out NavalPatrolSettlementChanged __state)
    {
        // It is assigned before the client early return because an out parameter must be set on
        // every path.
        __state = default;
        if (ModInformation.IsClient)
            return false;
        __state = GetSettlementState(__instance, settlement);
        return true;
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.DailyTickSettlement))]
    [HarmonyPostfix]
    public static void DailyTickSettlementPostfix(NavalPatrolPartiesCampaignBehavior __instance, Settlement settlement, NavalPatrolSettlementChanged __state)
    {
        if(ModInformation.IsClient)
            return;

        var currentSettlementState = GetSettlementState(__instance, settlement);
        // All three fields are compared. For example, if the settlement was not queued before but
        // is queued after the tick, IsQueued differs and the new state is published. If nothing
        // changed, nothing is sent.
        if (currentSettlementState.IsQueued == __state.IsQueued && currentSettlementState.QueueTime == __state.QueueTime && currentSettlementState.PatrolParty == __state.PatrolParty)
            return;

        MessageBroker.Instance.Publish(__instance, currentSettlementState);
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.RemoveSettlementParties))]
    [HarmonyPrefix]
    public static bool RemoveSettlementPartiesPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.SettlementEntered))]
    [HarmonyPrefix]
    public static bool SettlementEnteredPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.AiHourlyTick))]
    [HarmonyPrefix]
    public static bool AiHourlyTickPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.OnSettlementLeft))]
    [HarmonyPrefix]
    public static bool OnSettlementLeftPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.OnMobilePartyDestroyed))]
    [HarmonyPrefix]
    public static bool OnMobilePartyDestroyedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalPatrolPartiesCampaignBehavior.OnMobilePartyDestroyed))]
    [HarmonyPostfix]
    public static void OnMobilePartyDestroyedPostfix(NavalPatrolPartiesCampaignBehavior __instance, MobileParty party)
    {
        if (ModInformation.IsClient)
            return;

        // Only naval patrol parties affect a settlement's naval patrol state, so land patrols and
        // other parties are ignored.
        if (!party.IsPatrolParty || !party.PatrolPartyComponent.IsNaval) return;

        MessageBroker.Instance.Publish(__instance, GetSettlementState(__instance, party.HomeSettlement));
    }

    /// <summary>
    /// Reads the behaviour's _partyGenerationQueue directly. When the settlement is absent,
    /// TryGetValue returns false and leaves queueTime at its default, so a settlement that is not
    /// queued always reports the same default time.
    /// </summary>
    internal static NavalPatrolSettlementChanged GetSettlementState(NavalPatrolPartiesCampaignBehavior behavior, Settlement settlement)
    {
        bool isQueued = behavior._partyGenerationQueue.TryGetValue(settlement, out CampaignTime queueTime);
        return new(settlement, isQueued, queueTime, behavior.GetNavalPatrolParty(settlement));
    }
}
