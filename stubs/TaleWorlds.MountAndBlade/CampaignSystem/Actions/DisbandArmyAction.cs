// Stand-in for the engine's disbanding of an army: every party in it leaves it.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class DisbandArmyAction
    {
        public static void ApplyByArmyLeaderIsDead(Army army)
        {
            foreach (var party in MobileParty.All.Where(party => party.Army == army).ToList())
                party.Army = null;
        }
    }
}
