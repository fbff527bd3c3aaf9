// Stand-in for the engine's camp of a siege's attackers: where an observing party sees the camp,
// the first siege camp frame's position.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;

namespace TaleWorlds.CampaignSystem.Siege
{
    public class BesiegerCamp
    {
        public BesiegerCamp(SiegeEvent siegeEvent)
        {
            SiegeEvent = siegeEvent;
        }

        public SiegeEvent SiegeEvent { get; }

        private CampaignVec2 GetNearestBesiegerCampAroundObserverPosition(MobileParty mobileParty, MatrixFrame[] siegeCamp1GlobalFrames, MatrixFrame[] siegeCamp2GlobalFrames)
        {
            var frame = siegeCamp1GlobalFrames.Concat(siegeCamp2GlobalFrames).First();
            return new CampaignVec2(new Vec2(frame.origin.x, frame.origin.y), true);
        }
    }
}
