// Stand-in for the naval DLC's raft behaviour: a shipwrecked party leaves its raft in a settlement
// or when its leader is taken, and the main party on a raft gets the raft menu.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace NavalDLC.CampaignBehaviors
{
    public class RaftStateCampaignBehavior
    {
        public void OnMapEventEnded(MapEvent mapEvent)
        {
        }

        public void OnShipDestroyed(Ship ship)
        {
        }

        public void OnPartyLeftArmy(MobileParty mobileParty, Army army)
        {
        }

        public void OnSettlementEntered(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
            if (mobileParty != null && mobileParty.IsInRaftState)
                RaftStateChangeAction.DeactivateRaftStateForParty(mobileParty);
        }

        public void OnHeroPrisonerTaken(PartyBase capturer, Hero hero)
        {
            if (hero.PartyBelongedTo is { IsInRaftState: true } party)
                RaftStateChangeAction.DeactivateRaftStateForParty(party);
        }

        public void OnHeroPrisonerReleased(Hero prisoner)
        {
        }

        public void OnPlayerCharacterChanged()
        {
        }

        public void player_raft_state_continue_on_consequence(MenuCallbackArgs args)
        {
        }

        public void OnMobilePartyRaftStateChanged(MobileParty mobileParty)
        {
            if (mobileParty.IsMainParty && mobileParty.IsInRaftState)
                GameMenu.ActivateGameMenu("player_raft_state");
        }
    }
}
