// Stand-in for the naval DLC's kingdom policy behaviour: its handlers, with nothing for the
// stand-in campaign to do.
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalKingdomPolicyCampaignBehaviour
    {
        public void OnBarterAccepted()
        {
        }

        public void OnDailyTick()
        {
        }

        public void OnHourlyTickParty(MobileParty mobileParty)
        {
        }

        public void OnMobilePartyDestroyed(MobileParty mobileParty, PartyBase destroyerParty)
        {
        }

        public void OnSettlementOwnerChanged(Settlement settlement)
        {
        }

        public void OnRaidCompleted()
        {
        }

        public void OnShipOwnerChanged(Ship ship)
        {
        }
    }
}
