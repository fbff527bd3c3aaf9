// Stand-in for the engine's campaign map scene: its terrain and its navigation mesh.
using TaleWorlds.Library;

namespace TaleWorlds.CampaignSystem.Map
{
    public interface IMapScene
    {
        Vec2 GetTerrainSize();

        void GetMapBorders(out Vec2 minimumPosition, out Vec2 maximumPosition, out float maximumHeight);

        PathFaceRecord GetFaceIndex(ref CampaignVec2 position);
    }
}
