// Stand-in for the naval DLC's incidents behaviour: the stand-in campaign has no incidents to start.
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalIncidentsCampaignBehaviour
    {
        public void TryInvokeIncident(MobileParty mobileParty)
        {
        }
    }
}
