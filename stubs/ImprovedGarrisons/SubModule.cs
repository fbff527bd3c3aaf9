// Stand-in for Improved Garrisons' (ImprovedGarrisons.dll) module entry: at a game's start the mod
// keeps its garrison settings behaviour.
using ImprovedGarrisons.SaveSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace ImprovedGarrisons
{
    public sealed class SubModule : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            new GarrisonBehavior();
        }
    }
}
