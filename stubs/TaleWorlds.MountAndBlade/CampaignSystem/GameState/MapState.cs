// Stand-in for the campaign map's game state: the menu it had open, opened again when a save
// finishes loading.
using TaleWorlds.CampaignSystem.GameMenus;

namespace TaleWorlds.CampaignSystem.GameState
{
    public sealed class MapState
    {
        public string GameMenuId { get; set; }

        public void OnLoadingFinished()
        {
            if (!string.IsNullOrEmpty(GameMenuId))
                GameMenu.ActivateGameMenu(GameMenuId);
        }
    }
}
