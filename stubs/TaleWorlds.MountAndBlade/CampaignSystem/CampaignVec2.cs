// Stand-in for the engine's position on the campaign map, on land or at sea.
using TaleWorlds.Library;

namespace TaleWorlds.CampaignSystem
{
    public struct CampaignVec2
    {
        public CampaignVec2(Vec2 position, bool isOnLand)
        {
            X = position.x;
            Y = position.y;
            IsOnLand = isOnLand;
        }

        public float X { get; }

        public float Y { get; }

        public bool IsOnLand { get; }

        public float DistanceSquared(CampaignVec2 v) => (X - v.X) * (X - v.X) + (Y - v.Y) * (Y - v.Y);
    }
}
