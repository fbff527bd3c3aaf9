// Stand-in for the engine's point in campaign time; the stand-in campaign's clock does not run.
namespace TaleWorlds.CampaignSystem
{
    public readonly struct CampaignTime
    {
    }
}
