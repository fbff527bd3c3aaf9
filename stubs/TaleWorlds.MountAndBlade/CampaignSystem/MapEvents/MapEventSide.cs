// Stand-in for the engine's side of a battle: its battle and the parties on it.
namespace TaleWorlds.CampaignSystem.MapEvents
{
    public sealed class MapEventSide
    {
        internal MapEventSide(MapEvent mapEvent)
        {
            MapEvent = mapEvent;
        }

        public MapEvent MapEvent { get; }

        public List<MapEventParty> Parties { get; } = new List<MapEventParty>();
    }
}
