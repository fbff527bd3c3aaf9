// Stand-in for the engine's campaign events; the stand-in campaign's behaviours listen to none.
namespace TaleWorlds.CampaignSystem
{
    public class CampaignEventDispatcher
    {
        public static CampaignEventDispatcher Instance { get; } = new CampaignEventDispatcher();

        public void OnBeforeSave()
        {
        }

        public void RemoveListeners(object listener)
        {
        }
    }
}
