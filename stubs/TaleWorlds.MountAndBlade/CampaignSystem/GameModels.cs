// Stand-in for the engine's set of the campaign's game models.
using TaleWorlds.CampaignSystem.ComponentInterfaces;

namespace TaleWorlds.CampaignSystem
{
    public sealed class GameModels
    {
        public ShipCostModel ShipCostModel { get; set; } = new ShipCostModel();

        public ClanTierModel ClanTierModel { get; set; } = new ClanTierModel();

        public CharacterDevelopmentModel CharacterDevelopmentModel { get; set; } = new CharacterDevelopmentModel();
    }
}
