// Stand-in for the engine's maker of the campaign map scene.
namespace TaleWorlds.CampaignSystem.Map
{
    public interface IMapSceneCreator
    {
        IMapScene CreateMapScene();
    }
}
