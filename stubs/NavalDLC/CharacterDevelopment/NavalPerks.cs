// Stand-in for the naval DLC's perks: the boatswain perks.
using TaleWorlds.CampaignSystem.CharacterDevelopment;

namespace NavalDLC.CharacterDevelopment
{
    public static class NavalPerks
    {
        public static class Boatswain
        {
            public static PerkObject NavalHorde { get; } = new PerkObject("BoatswainNavalHorde");

            public static PerkObject Optimization { get; } = new PerkObject("BoatswainOptimization");

            public static PerkObject GildedPurse { get; } = new PerkObject("BoatswainGildedPurse");
        }
    }
}
