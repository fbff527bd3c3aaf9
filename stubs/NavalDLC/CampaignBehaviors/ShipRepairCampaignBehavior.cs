// Stand-in for the naval DLC's ship repair behaviour: a party in a settlement has its ships' hulls
// mended each day.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class ShipRepairCampaignBehavior
    {
        public void DailyTickParty(MobileParty mobileParty)
        {
            if (mobileParty.CurrentSettlement == null)
                return;
            foreach (var ship in mobileParty.Ships)
                ship.HitPoints = ship.MaxHitPoints;
        }

        public void OnAfterSettlementEnter(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
        }

        public void OnShipDestroyed(Ship ship)
        {
        }
    }
}
