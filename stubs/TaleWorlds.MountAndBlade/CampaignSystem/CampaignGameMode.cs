// Stand-in for the campaign's game modes.
namespace TaleWorlds.CampaignSystem
{
    public enum CampaignGameMode
    {
        Campaign,
    }
}
