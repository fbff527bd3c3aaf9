// Stand-in for the naval DLC's map scene wrapper: the sea paths of pirate spawns, and positions
// projected onto the sea's navigation mesh.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;

namespace NavalDLC
{
    public interface INavalMapSceneWrapper
    {
        List<(CampaignVec2 Position, float Z)> AddScaleTransformation(string spawnName);

        Vec2 ResetScale(Vec2 position);

        void ApplyStateToEntities(float tolerance);
    }
}
