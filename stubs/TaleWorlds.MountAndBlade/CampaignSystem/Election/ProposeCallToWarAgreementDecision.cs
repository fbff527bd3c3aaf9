// Stand-in for the engine's decision to call a kingdom's allies into a war against a faction.
namespace TaleWorlds.CampaignSystem.Election
{
    public sealed class ProposeCallToWarAgreementDecision : KingdomDecision
    {
        public ProposeCallToWarAgreementDecision(Clan proposerClan, IFaction enemyFaction)
            : base(proposerClan)
        {
            EnemyFaction = enemyFaction;
        }

        public IFaction EnemyFaction { get; }
    }
}
