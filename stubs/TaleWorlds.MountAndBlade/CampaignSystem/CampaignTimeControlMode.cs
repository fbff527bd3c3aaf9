// Stand-in for the engine's campaign clock modes: stopped, or running until something stops it.
namespace TaleWorlds.CampaignSystem
{
    public enum CampaignTimeControlMode
    {
        Stop,
        StoppablePlay,
    }
}
