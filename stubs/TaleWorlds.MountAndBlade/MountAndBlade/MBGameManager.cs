// Stand-in for the engine's game manager: a new game is made from the manager's game type and loads
// over the engine's ticks, one step a tick: the game type's objects, its visuals, its last loading
// state; then every loaded sub-module's game hooks run and the game is loaded.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBGameManager : GameManagerBase
    {
        private Game game;

        protected internal abstract GameType CreateGameType();

        public static void StartNewGame(MBGameManager gameManager)
        {
            Current = gameManager;
            gameManager.game = Game.CreateGame(gameManager.CreateGameType());
            // No module here reads the starter or initializer objects, so none is made.
            Module.CurrentModule.SubModules.ToList().ForEach(s => s.OnGameStart(gameManager.game, null));
        }

        public override void OnTick(float dt)
        {
            if (game == null || IsLoaded)
                return;
            switch (CurrentStep++)
            {
                case 0:
                    game.GameType.OnNewGameCreated(game);
                    break;
                case 1:
                    game.GameType.LoadVisuals();
                    break;
                case 2:
                    // The game type stays in its last loading state once it is there.
                    game.GameType.CurrentLoadingState = GameTypeLoadingStates.PostInitializeFourthState;
                    break;
                default:
                    var subModules = Module.CurrentModule.SubModules.ToList();
                    subModules.ForEach(s => s.OnNewGameCreated(game, null));
                    subModules.ForEach(s => s.OnGameInitializationFinished(game));
                    IsLoaded = true;
                    break;
            }
        }
    }
}
