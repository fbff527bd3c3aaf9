// Stand-in for the engine's encounter of the player's party: finishing it can close its menu.
namespace TaleWorlds.CampaignSystem.Encounters
{
    public static class PlayerEncounter
    {
        public static void Finish(bool closeMenu)
        {
            if (closeMenu && Campaign.Current != null)
                Campaign.Current.CurrentMenuContext = null;
        }
    }
}
