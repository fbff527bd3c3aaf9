// Stand-in for the engine's decision put to a kingdom's clans: the clan that proposes it.
namespace TaleWorlds.CampaignSystem.Election
{
    public abstract class KingdomDecision
    {
        protected KingdomDecision(Clan proposerClan)
        {
            ProposerClan = proposerClan;
        }

        public Clan ProposerClan { get; }
    }
}
