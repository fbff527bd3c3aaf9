// Stand-in for the naval DLC's sea damage behaviour: the stand-in campaign's sea does no damage.
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.CampaignBehaviors
{
    public class SeaDamageCampaignBehavior
    {
        public void HourlyTickParty(MobileParty mobileParty)
        {
        }
    }
}
