// Stand-in for the engine's town or castle of a settlement.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Settlements
{
    public sealed class Town
    {
        public Town(Settlement settlement)
        {
            Settlement = settlement;
        }

        public Settlement Settlement { get; }

        public bool IsCastle { get; set; }

        public TextObject Name => Settlement.Name;

        public float Prosperity { get; set; }

        public float Loyalty { get; set; }

        public float Security { get; set; }

        public float FoodStocks { get; set; }

        public TaleWorlds.CampaignSystem.Party.MobileParty GarrisonParty { get; set; }
    }
}
