// Stand-in for the engine's game menu: opened by id in the campaign's menu context, its init run
// when it opens.
namespace TaleWorlds.CampaignSystem.GameMenus
{
    public sealed class GameMenu
    {
        private readonly Action _onInit;

        public GameMenu(string stringId, Action onInit = null)
        {
            StringId = stringId;
            _onInit = onInit;
        }

        public string StringId { get; }

        public static void ActivateGameMenu(string menuId)
        {
            Campaign.Current.CurrentMenuContext = new MenuContext();
            SwitchToMenu(menuId);
        }

        public static void SwitchToMenu(string menuId)
        {
            var menu = new GameMenu(menuId);
            Campaign.Current.CurrentMenuContext.GameMenu = menu;
            menu.RunOnInit();
        }

        public void RunOnInit()
        {
            _onInit?.Invoke();
        }
    }
}
