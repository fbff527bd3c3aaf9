/*
 * Limits ship distribution to the server and changes how gold is recovered from leftover ships for
 * player clans. Party disbanding runs only on the server. Destruction of a player-clan party that
 * is not a caravan is skipped, so the original does not redistribute those ships. When gold is
 * recovered from a player clan's remaining ships, the sale value is computed here, a notification
 * is published, and the gold goes to the clan leader. The original runs only for non-player clans.
 */
using Common;
using Common.Messaging;
using Coop.Naval.Notifications.Messages;
using GameInterface.Services.Clans.Extensions;
using GameInterface.Services.Heroes.Extensions;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using NavalDLC.CharacterDevelopment;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalShipDistributionCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalShipDistributionCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(NavalShipDistributionCampaignBehavior.OnPartyDisbanded))]
    [HarmonyPrefix]
    public static bool OnPartyDisbandedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalShipDistributionCampaignBehavior.OnMobilePartyDestroyed))]
    [HarmonyPrefix]
    public static bool OnMobilePartyDestroyedPrefix(MobileParty party)
    {
        if (ModInformation.IsClient)
            return false;

        if (party.IsCaravan)
            return true;

        // Caravans pass through regardless of clan. For any other party, the original runs only
        // when its clan is not a player clan.
        return !party.ActualClan.IsPlayerClan();
    }

    [HarmonyPatch(nameof(NavalShipDistributionCampaignBehavior.RecoverGoldFromRemainingShipsAfterDistribution))]
    [HarmonyPrefix]
    public static bool RecoverGoldFromRemainingShipsAfterDistributionPrefix(MobileParty party)
    {
        // This prefix has no server check. A non-player clan falls through to the original. A
        // player clan never reaches it.
        if(!party.ActualClan.IsPlayerClan()) return true;
        
        Hero hero = party.ActualClan.Leader;
        // No gold is moved if the leader is missing or inactive, or if there are no ships to sell.
        if (hero is not { IsActive: true } || party.Ships.Count == 0) return false;

        var shipCostModel = Campaign.Current.Models.ShipCostModel;
        // Both the sum and the penalty step truncate to int. For example, ship values of 1000.6
        // and 500.2 sum to 1500.8, which becomes 1500; a penalty factor of 0.5 then gives 750.
        var gold = (int)party.Ships.Sum(ship => shipCostModel.GetShipTradeValue(ship, party.Party));
        gold = (int)(gold * shipCostModel.GetShipSellingPenalty());
        
        if(party.Owner is not null)
            MessageBroker.Instance.Publish(party, new NotifyShipsGoldRecovered(party.ActualClan, party.Owner, gold));

        // A null giver means the gold is created for the leader rather than taken from another
        // hero.
        GiveGoldAction.ApplyBetweenCharacters(null, hero, gold);
        return false;
    }
}
