// Stand-in for the engine's gold transfer: what the giver loses the receiver gains; a missing giver
// loses nothing.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
        {
            giverHero?.ChangeHeroGold(-amount);
            recipientHero?.ChangeHeroGold(amount);
        }
    }
}
