// Stand-in for the engine's arguments of a menu option's condition or consequence.
namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuCallbackArgs
    {
    }
}
