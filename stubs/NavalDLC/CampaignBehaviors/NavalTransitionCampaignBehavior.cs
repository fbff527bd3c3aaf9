// Stand-in for the naval DLC's port menu behaviour: waiting in port, setting sail and repairing the
// main party's ships.
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalTransitionCampaignBehavior
    {
        public bool wait_here_on_condition(MenuCallbackArgs args) => Settlement.CurrentSettlement != null;

        public void set_sail_consequence(MenuCallbackArgs args)
        {
            LeaveSettlementAction.ApplyForParty(MobileParty.MainParty);
        }

        public void repair_ships_consequence(MenuCallbackArgs args)
        {
            foreach (var ship in MobileParty.MainParty.Ships)
                ship.HitPoints = ship.MaxHitPoints;
        }
    }
}
