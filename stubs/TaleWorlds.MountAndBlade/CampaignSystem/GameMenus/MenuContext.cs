// Stand-in for the engine's menu context: the menu open in it.
namespace TaleWorlds.CampaignSystem.GameMenus
{
    public sealed class MenuContext
    {
        public GameMenu GameMenu { get; internal set; }
    }
}
