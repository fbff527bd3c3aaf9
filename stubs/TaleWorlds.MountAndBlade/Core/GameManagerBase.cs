// Stand-in for the engine's game manager: the one that runs the current game, which it has loaded
// once its loading is done.
namespace TaleWorlds.Core
{
    public abstract class GameManagerBase
    {
        public static GameManagerBase Current { get; internal set; }

        public bool IsLoaded { get; internal set; }

        // The loading step that the manager is at.
        internal int CurrentStep { get; set; }

        // A manager with no game to load has nothing to advance between frames.
        public virtual void OnTick(float dt)
        {
        }
    }
}
