// Stand-in for the engine's AI of a party: whether it thinks again at the next hour.
namespace TaleWorlds.CampaignSystem.Party
{
    public class MobilePartyAi
    {
        public bool RethinkAtNextHourlyTick { get; set; }
    }
}
