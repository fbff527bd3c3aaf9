// Stand-in for the engine's change of a shipwrecked party's raft state.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class RaftStateChangeAction
    {
        public static void DeactivateRaftStateForParty(MobileParty mobileParty)
        {
            mobileParty.IsInRaftState = false;
        }
    }
}
