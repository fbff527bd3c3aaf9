// Stand-in for the engine's visual of a battle on the map.
namespace TaleWorlds.CampaignSystem.MapEvents
{
    public interface IMapEventVisual
    {
        void Initialize(CampaignVec2 position, bool isVisible);

        void OnMapEventEnd();

        void SetVisibility(bool isVisible);
    }
}
