// Stand-in for the campaign's maker of map visuals.
using TaleWorlds.CampaignSystem.MapEvents;

namespace TaleWorlds.CampaignSystem
{
    public class VisualCreator
    {
        public IMapEventVisualCreator MapEventVisualCreator { get; set; }
    }
}
