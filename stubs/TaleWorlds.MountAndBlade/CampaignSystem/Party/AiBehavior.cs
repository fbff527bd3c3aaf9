// Stand-in for the engine's behaviours of a party's AI.
namespace TaleWorlds.CampaignSystem.Party
{
    public enum AiBehavior
    {
        None,
    }
}
