// Stand-in for the naval DLC's fishing behaviour: its handlers, with nothing for the stand-in
// campaign to do.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalFishingCampaignBehaviour
    {
        public void OnDailyTickSettlement(Settlement settlement)
        {
        }

        public void OnHourlyTickParty(MobileParty mobileParty)
        {
        }
    }
}
