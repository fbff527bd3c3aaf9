// Stand-in for the engine's game manager: the one that runs the current game, which it has loaded
// once its loading is done.
namespace TaleWorlds.Core
{
    public abstract class GameManagerBase
    {
        public static GameManagerBase Current { get; internal set; }

        public bool IsLoaded { get; internal set; }

        // The loading step: 0 while loading, 1 once loaded.
        internal int CurrentStep => IsLoaded ? 1 : 0;

        // The stand-in game has nothing to advance between frames.
        public virtual void OnTick(float dt)
        {
        }
    }
}
