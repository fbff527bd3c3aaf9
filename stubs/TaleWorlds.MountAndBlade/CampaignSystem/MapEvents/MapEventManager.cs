// Stand-in for the engine's list of the campaign's battles.
namespace TaleWorlds.CampaignSystem.MapEvents
{
    public sealed class MapEventManager
    {
        public List<MapEvent> MapEvents { get; } = new List<MapEvent>();
    }
}
