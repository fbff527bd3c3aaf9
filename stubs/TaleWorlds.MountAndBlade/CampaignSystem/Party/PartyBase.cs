// Stand-in for the engine's party of a mobile party or a settlement: its troops, prisoners and the
// side of a battle it is on.
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Party
{
    public sealed class PartyBase
    {
        private MapEventSide _mapEventSide;

        internal PartyBase(MobileParty mobileParty)
            : this()
        {
            MobileParty = mobileParty;
        }

        internal PartyBase(Settlement settlement)
            : this()
        {
            Settlement = settlement;
        }

        private PartyBase()
        {
            MemberRoster = new TroopRoster(this);
            PrisonRoster = new TroopRoster(this);
        }

        public MobileParty MobileParty { get; }

        public Settlement Settlement { get; }

        public TextObject Name => MobileParty != null ? MobileParty.Name : Settlement?.Name;

        public Hero LeaderHero => MobileParty?.LeaderHero;

        public IFaction MapFaction => MobileParty != null ? MobileParty.MapFaction : Settlement?.MapFaction;

        public TroopRoster MemberRoster { get; }

        public TroopRoster PrisonRoster { get; }

        public ItemRoster ItemRoster { get; } = new ItemRoster();

        // The ships whose owner is this party.
        internal List<Ship> ShipList { get; } = new List<Ship>();

        public IReadOnlyList<Ship> Ships => ShipList;

        public int NumberOfHealthyMembers => MemberRoster.TotalHealthyCount;

        public MapEvent MapEvent => _mapEventSide?.MapEvent;

        // Joining a side puts the party on its list; leaving takes it off.
        public MapEventSide MapEventSide
        {
            get => _mapEventSide;
            set
            {
                _mapEventSide?.Parties.RemoveAll(party => party?.Party == this);
                _mapEventSide = value;
                value?.Parties.Add(new MapEventParty(this));
            }
        }
    }
}
