// Stand-in for the sandbox's campaign map scene. The stand-in loads no scene, so it has no terrain
// and no navigation mesh.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.Library;

namespace SandBox
{
    public class MapScene : IMapScene
    {
        public virtual Vec2 GetTerrainSize() => new Vec2(0f, 0f);

        public virtual void GetMapBorders(out Vec2 minimumPosition, out Vec2 maximumPosition, out float maximumHeight)
        {
            minimumPosition = maximumPosition = new Vec2(0f, 0f);
            maximumHeight = 0f;
        }

        public virtual PathFaceRecord GetFaceIndex(ref CampaignVec2 position) => PathFaceRecord.NullFaceRecord;
    }
}
