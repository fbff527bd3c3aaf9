// Stand-in for the engine's game type: what kind of game runs, what it holds when it is new, and the
// visuals it loads.
namespace TaleWorlds.Core
{
    public abstract class GameType
    {
        internal GameTypeLoadingStates CurrentLoadingState { get; set; }

        protected internal virtual void OnNewGameCreated(Game game)
        {
        }

        protected internal virtual void LoadVisuals()
        {
        }
    }
}
