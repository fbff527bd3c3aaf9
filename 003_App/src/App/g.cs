using DedicatedServer;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;

namespace App;

/// <summary>
/// The headless campaign map scene. A dedicated server loads no scene, so the map's extents stand
/// for its terrain, and each position inside the map's border lies on the face of its own unit
/// cell; positions outside lie on no face.
/// </summary>
internal sealed class g : MapScene
{
    private readonly MapExtents extents = MapExtents.Vanilla;

    public override Vec2 GetTerrainSize() => new Vec2(extents.TerrainSizeX, extents.TerrainSizeY);

    public override PathFaceRecord GetFaceIndex(ref CampaignVec2 position)
    {
        if (position.X < extents.BorderMinX || position.X > extents.BorderMaxX || position.Y < extents.BorderMinY || position.Y > extents.BorderMaxY)
        {
            return PathFaceRecord.NullFaceRecord;
        }
        return new PathFaceRecord((int)position.X + (int)position.Y * (int)extents.TerrainSizeX);
    }
}
