// Stand-in for the engine's clan: its leader, its kingdom and the wars of the faction it is in.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public sealed class Clan : MBObjectBase, IFaction
    {
        public Clan(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }

        public static IReadOnlyList<Clan> All => MBObjectManager.Instance?.GetObjectTypeList<Clan>() ?? new List<Clan>();

        public bool IsMinorFaction { get; set; }

        public bool IsRebelClan { get; set; }

        public IReadOnlyList<CharacterObject> MinorFactionCharacterTemplates { get; set; }

        public Hero Leader { get; set; }

        public static Clan PlayerClan => Hero.MainHero?.Clan;

        public TaleWorlds.CampaignSystem.Party.PartyTemplateObject DefaultPartyTemplate { get; set; }

        public Kingdom Kingdom { get; set; }

        public IFaction MapFaction => (IFaction)Kingdom ?? this;

        public bool IsAtWarWith(IFaction other) => FactionManager.IsAtWar(MapFaction, other.MapFaction);

        public float Influence { get; set; }

        public float Renown { get; private set; }

        // The tier follows the renown, as the campaign's clan tier model counts it.
        public int Tier { get; private set; }

        public void AddRenown(float value, bool shouldNotifyPlayer = true)
        {
            Renown += value;
            UpdateTier();
        }

        private void UpdateTier()
        {
            Tier = Campaign.Current.Models.ClanTierModel.CalculateTier(this);
        }

        public bool IsEliminated { get; set; }

        public bool IsUnderMercenaryService { get; set; }

        public bool IsBanditFaction { get; set; }

        public CultureObject Culture { get; set; }

        public TextObject EncyclopediaText { get; set; }

        public uint Color { get; set; }
    }
}
