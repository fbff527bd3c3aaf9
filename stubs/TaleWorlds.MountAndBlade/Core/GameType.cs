// Stand-in for the engine's game type: what kind of game runs, and what it holds when it is new.
namespace TaleWorlds.Core
{
    public abstract class GameType
    {
        internal GameTypeLoadingStates CurrentLoadingState { get; set; }

        protected internal virtual void OnNewGameCreated(Game game)
        {
        }
    }
}
