// Stand-in for the naval DLC's ship naming behaviour: the stand-in campaign's ships keep their names.
using TaleWorlds.CampaignSystem.Naval;

namespace NavalDLC.CampaignBehaviors
{
    public class ShipNameCampaignBehavior
    {
        public void OnShipOwnerChanged(Ship ship)
        {
        }
    }
}
