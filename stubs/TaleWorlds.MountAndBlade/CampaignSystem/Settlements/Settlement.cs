// Stand-in for the engine's settlement: its owner's faction, its party and its village. A new
// settlement is in the current campaign's list.
using TaleWorlds.CampaignSystem.Party;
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

        public TextObject Name { get; set; }

        public bool IsFortification { get; set; }

        public Clan OwnerClan { get; set; }

        public IFaction MapFaction => OwnerClan?.MapFaction;

        public PartyBase Party { get; }

        public Village Village { get; set; }
    }
}
