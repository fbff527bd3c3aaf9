// Stand-in for the engine's settlement: its owner's faction, its party and its village. A new
// settlement is in the current campaign's list.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Settlements
{
    public sealed class Settlement : MBObjectBase
    {
        public Settlement(string stringId) : base(stringId)
        {
            Party = new PartyBase(this);
            Campaign.Current?.Settlements.Add(this);
        }

        public static IReadOnlyList<Settlement> All => Campaign.Current?.Settlements;

        // The settlement the main party is in.
        public static Settlement CurrentSettlement => MobileParty.MainParty?.CurrentSettlement;

        public static Settlement FindFirst(Func<Settlement, bool> predicate) => All?.FirstOrDefault(predicate);

        public bool IsHideout { get; set; }

        public TextObject Name { get; set; }

        public bool IsFortification { get; set; }

        public Clan OwnerClan { get; set; }

        public IFaction MapFaction => OwnerClan?.MapFaction;

        public PartyBase Party { get; }

        public Village Village { get; set; }

        public Town Town { get; set; }

        public bool IsTown => Town != null && !Town.IsCastle;

        public bool IsCastle => Town?.IsCastle == true;

        public bool IsVillage => Village != null;

        public CultureObject Culture { get; set; }

        public float Militia { get; set; }

        public TextObject EncyclopediaText { get; set; }

        // A settlement is under siege while a party of the current campaign besieges it.
        public bool IsUnderSiege => Campaign.Current?.MobileParties.Any(party => party.BesiegedSettlement == this) == true;

        public CampaignVec2 Position { get; set; }

        public Vec2 GetPosition2D => new Vec2(Position.X, Position.Y);

        public CampaignVec2 GatePosition { get; set; }

        // Where ships dock at the settlement; none until one is set.
        public CampaignVec2? PortPosition { get; private set; }

        public void SetPortPosition(CampaignVec2 position)
        {
            PortPosition = position;
        }
    }
}
