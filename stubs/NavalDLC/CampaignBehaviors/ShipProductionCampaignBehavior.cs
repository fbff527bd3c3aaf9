// Stand-in for the naval DLC's ship production behaviour: its handlers, with nothing for the
// stand-in campaign to do.
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class ShipProductionCampaignBehavior
    {
        public void DailyTickTown(Settlement settlement)
        {
        }

        public void OnShipCreated(Ship ship)
        {
        }

        public void OnShipDestroyed(Ship ship)
        {
        }

        public void OnShipOwnerChanged(Ship ship)
        {
        }
    }
}
