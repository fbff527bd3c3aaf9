// Stand-in for the engine's party on the map: its leader, troops, prisoners, faction, settlement,
// army and battle. A new party is in the current campaign's list.
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Party
{
    /// <summary>
    /// Here IsBandit, IsGarrison and IsCaravan are flags set by hand and kept apart from
    /// PartyComponent, unlike the game, which takes a party's kind from its component; only
    /// IsPatrolParty follows the component in this stub.
    /// </summary>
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

        public PartyComponent PartyComponent { get; set; }

        public bool IsBandit { get; set; }

        public bool IsGarrison { get; set; }

        public CampaignVec2 Position { get; set; }

        public CampaignVec2 TargetPosition { get; set; }

        public Vec2 GetPosition2D => new Vec2(Position.X, Position.Y);

        public Settlement TargetSettlement { get; set; }

        // The siege the party is in, and the settlement that the siege is of.
        public SiegeEvent SiegeEvent { get; set; }

        public Settlement BesiegedSettlement => SiegeEvent?.BesiegedSettlement;

        public AiBehavior DefaultBehavior { get; set; }

        public AiBehavior ShortTermBehavior { get; set; }

        public MobilePartyAi Ai { get; } = new MobilePartyAi();

        public Army Army { get; set; }

        public TroopRoster MemberRoster => Party.MemberRoster;

        public TroopRoster PrisonRoster => Party.PrisonRoster;

        public MapEvent MapEvent => Party.MapEvent;

        public bool IsActive { get; internal set; } = true;

        public bool IsDisbanding { get; internal set; }

        public bool IsLordParty => LeaderHero?.IsLord == true;

        public bool IsMainParty => this == MainParty;

        public IReadOnlyList<Ship> Ships => Party.Ships;

        public ItemRoster ItemRoster => Party.ItemRoster;

        // A party with ships can sail.
        public bool HasNavalNavigationCapability => Ships.Count > 0;

        public float SeeingRange { get; set; }

        public bool IsInRaftState { get; internal set; }

        public bool IsCaravan { get; set; }

        public Hero Owner { get; set; }

        public Settlement HomeSettlement { get; set; }

        public PatrolPartyComponent PatrolPartyComponent => PartyComponent as PatrolPartyComponent;

        public bool IsPatrolParty => PatrolPartyComponent != null;

        public bool IsTransitionInProgress { get; private set; }

        public void CancelNavigationTransition()
        {
            IsTransitionInProgress = false;
        }
    }
}
