// Stand-in for the engine's siege: the settlement under siege.
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Siege
{
    public class SiegeEvent
    {
        public SiegeEvent(Settlement besiegedSettlement)
        {
            BesiegedSettlement = besiegedSettlement;
        }

        public Settlement BesiegedSettlement { get; }
    }
}
