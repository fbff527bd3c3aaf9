// Stand-in for the naval DLC's ship distribution behaviour: the ships a destroyed party leaves are
// sold, and its clan's leader gets what they fetch.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalShipDistributionCampaignBehavior
    {
        public void OnPartyDisbanded(MobileParty disbandParty, Settlement relatedSettlement)
        {
        }

        public void OnMobilePartyDestroyed(MobileParty party, PartyBase destroyerParty)
        {
            RecoverGoldFromRemainingShipsAfterDistribution(party);
        }

        public void RecoverGoldFromRemainingShipsAfterDistribution(MobileParty party)
        {
            var model = Campaign.Current.Models.ShipCostModel;
            var gold = party.Ships.Sum(ship => model.GetShipTradeValue(ship, party.Party)) * model.GetShipSellingPenalty();
            GiveGoldAction.ApplyBetweenCharacters(null, party.ActualClan?.Leader, (int)gold);
        }
    }
}
