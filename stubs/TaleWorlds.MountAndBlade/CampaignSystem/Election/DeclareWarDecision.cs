// Stand-in for the engine's decision of a kingdom to declare war on a faction.
namespace TaleWorlds.CampaignSystem.Election
{
    public sealed class DeclareWarDecision : KingdomDecision
    {
        public DeclareWarDecision(Clan proposerClan, IFaction factionToDeclareWarOn) : base(proposerClan)
        {
            FactionToDeclareWarOn = factionToDeclareWarOn;
        }

        public IFaction FactionToDeclareWarOn { get; }

        public Kingdom Kingdom => ProposerClan.Kingdom;
    }
}
