// Stand-in for the engine's party on the map: its leader, troops, prisoners, faction, settlement,
// army and battle. A new party is in the current campaign's list.
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Party
{
    public sealed class MobileParty : MBObjectBase
    {
        public MobileParty(string stringId) : base(stringId)
        {
            Party = new PartyBase(this);
            Campaign.Current?.MobileParties.Add(this);
        }

        public static IReadOnlyList<MobileParty> All => Campaign.Current?.MobileParties;

        public static MobileParty MainParty => Campaign.Current?.MainParty;

        public PartyBase Party { get; }

        public TextObject Name { get; set; }

        public Hero LeaderHero { get; set; }

        public Clan ActualClan { get; set; }

        public IFaction MapFaction => ActualClan?.MapFaction;

        public Settlement CurrentSettlement { get; set; }

        public Army Army { get; set; }

        public TroopRoster MemberRoster => Party.MemberRoster;

        public TroopRoster PrisonRoster => Party.PrisonRoster;

        public MapEvent MapEvent => Party.MapEvent;

        public bool IsActive { get; internal set; } = true;

        public bool IsDisbanding { get; internal set; }

        public bool IsLordParty => LeaderHero?.IsLord == true;

        public bool IsMainParty => this == MainParty;

        public bool IsTransitionInProgress { get; private set; }

        public void CancelNavigationTransition()
        {
            IsTransitionInProgress = false;
        }
    }
}
