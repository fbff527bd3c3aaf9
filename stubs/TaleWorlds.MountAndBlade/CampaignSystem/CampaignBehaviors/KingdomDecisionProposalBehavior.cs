// Stand-in for the engine's behaviour by which the AI clans of a kingdom propose decisions: a clan
// may pick a kingdom it is at peace with and put a war on it to the vote.
using TaleWorlds.CampaignSystem.Election;

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public class KingdomDecisionProposalBehavior
    {
        public bool ConsiderWar(Clan clan, Kingdom kingdom, IFaction otherFaction)
        {
            if (kingdom.IsAtWarWith(otherFaction))
                return false;
            kingdom.AddDecision(new DeclareWarDecision(clan, otherFaction));
            return true;
        }

        public KingdomDecision GetRandomWarDecision(Clan clan)
        {
            var target = Campaign.Current.Kingdoms.FirstOrDefault(k => k != clan.Kingdom && !k.IsEliminated && !clan.Kingdom.IsAtWarWith(k));
            return target == null ? null : new DeclareWarDecision(clan, target);
        }
    }
}
