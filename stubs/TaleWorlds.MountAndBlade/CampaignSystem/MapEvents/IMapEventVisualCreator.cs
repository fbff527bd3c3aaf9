// Stand-in for the engine's maker of battle visuals.
namespace TaleWorlds.CampaignSystem.MapEvents
{
    public interface IMapEventVisualCreator
    {
        IMapEventVisual CreateMapEventVisual(MapEvent mapEvent);
    }
}
