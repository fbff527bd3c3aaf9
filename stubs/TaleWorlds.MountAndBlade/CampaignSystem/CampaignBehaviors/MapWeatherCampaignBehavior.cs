// Stand-in for the engine's behaviour that changes the map's weather.
namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public class MapWeatherCampaignBehavior
    {
    }
}
