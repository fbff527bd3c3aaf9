// Stand-in for the options of a new campaign; the stand-in campaign reads none.
namespace TaleWorlds.CampaignSystem.AdvancedStartOptions
{
    public class AdvancedStartOptionsData
    {
    }
}
