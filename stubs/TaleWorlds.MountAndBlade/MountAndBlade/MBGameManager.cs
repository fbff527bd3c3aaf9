// Stand-in for the engine's game manager: a new game is made from the manager's game type, then
// every loaded sub-module's game hooks run.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBGameManager : GameManagerBase
    {
        protected internal abstract GameType CreateGameType();

        public static void StartNewGame(MBGameManager gameManager)
        {
            Current = gameManager;
            var game = Game.CreateGame(gameManager.CreateGameType());
            var subModules = Module.CurrentModule.SubModules.ToList();
            // No module here reads the starter or initializer objects, so none is made.
            subModules.ForEach(s => s.OnGameStart(game, null));
            game.GameType.OnNewGameCreated(game);
            subModules.ForEach(s => s.OnNewGameCreated(game, null));
            subModules.ForEach(s => s.OnGameInitializationFinished(game));
            gameManager.IsLoaded = true;
        }
    }
}
