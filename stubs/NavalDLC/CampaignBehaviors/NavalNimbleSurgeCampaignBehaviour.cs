// Stand-in for the naval DLC's nimble surge behaviour: its handlers, with nothing for the stand-in
// campaign to do.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalNimbleSurgeCampaignBehaviour
    {
        public void OnSettlementEntered(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
        }

        public void OnMobilePartyDestroyed(MobileParty mobileParty, PartyBase destroyerParty)
        {
        }
    }
}
