// Stand-in for the engine's behaviour that sends parties out of settlements of factions they are at
// war with.
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public sealed class PartyDiplomaticHandlerCampaignBehavior
    {
        public void CheckSettlementSuitabilityForParties(IEnumerable<MobileParty> parties)
        {
            foreach (var party in parties)
            {
                var settlement = party.CurrentSettlement;
                if (settlement?.MapFaction != null && party.MapFaction != null && party.MapFaction.IsAtWarWith(settlement.MapFaction))
                    LeaveSettlementAction.ApplyForParty(party);
            }
        }
    }
}
