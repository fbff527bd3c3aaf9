// Stand-in for the naval DLC's pirates behaviour: a pirate fleet with no healthy men left is
// disbanded, and a patrol zone is seen when it is within the main party's seeing range.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.CampaignBehaviors
{
    public class PiratesCampaignBehavior
    {
        public void DailyTickClan(Clan clan)
        {
        }

        public void DailyTickParty(MobileParty mobileParty)
        {
        }

        public void AiHourlyTick(MobileParty mobileParty)
        {
        }

        public void MapEventEnded(MapEvent mapEvent)
        {
        }

        public void OnMobilePartyDestroyed(MobileParty mobileParty, PartyBase destroyerParty)
        {
        }

        public void OnGameLoaded()
        {
        }

        public void TryRemoveWeakPirate(MobileParty pirateParty)
        {
            if (pirateParty.MapEvent == null && pirateParty.MemberRoster.TotalHealthyCount == 0)
                DestroyPartyAction.ApplyForDisbanding(pirateParty, null);
        }

        public bool IsPointVisibleToPlayer(PatrolZone zone)
        {
            var party = MobileParty.MainParty;
            return party != null && party.Position.DistanceSquared(zone.Position) < party.SeeingRange * party.SeeingRange;
        }

        public class PatrolZone
        {
            public CampaignVec2 Position { get; set; }

            public float Radius { get; set; }
        }
    }
}
