// Stand-in for the engine's leaving of a settlement: the party is outside.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class LeaveSettlementAction
    {
        public static void ApplyForParty(MobileParty mobileParty)
        {
            mobileParty.CurrentSettlement = null;
        }
    }
}
