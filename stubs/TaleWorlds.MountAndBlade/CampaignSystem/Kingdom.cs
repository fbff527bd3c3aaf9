// Stand-in for the engine's kingdom: its ruling clan, whose leader leads it, its wars and the
// decisions put to its clans.
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public sealed class Kingdom : MBObjectBase, IFaction
    {
        private readonly List<KingdomDecision> _unresolvedDecisions = new List<KingdomDecision>();

        public Kingdom(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }

        public Clan RulingClan { get; set; }

        public Hero Leader => RulingClan?.Leader;

        public IFaction MapFaction => this;

        // The clans whose kingdom this is.
        public IReadOnlyList<Clan> Clans => Clan.All.Where(clan => clan.Kingdom == this).ToList();

        public bool IsEliminated { get; set; }

        public CultureObject Culture { get; set; }

        public TextObject EncyclopediaText { get; set; }

        public uint Color { get; set; }

        public uint Color2 { get; set; }

        public IReadOnlyList<KingdomDecision> UnresolvedDecisions => _unresolvedDecisions;

        public bool IsAtWarWith(IFaction other) => FactionManager.IsAtWar(this, other.MapFaction);

        // A decision is put to the kingdom's clans; only a clan of the kingdom can propose one.
        public void AddDecision(KingdomDecision kingdomDecision)
        {
            if (kingdomDecision.ProposerClan.Kingdom == this)
                _unresolvedDecisions.Add(kingdomDecision);
        }
    }
}
