// Stand-in for the engine's sub-module base class: the hooks the engine calls on each module.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }

        protected internal virtual void OnApplicationTick(float dt)
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        public virtual void OnGameLoaded(Game game, object initializerObject)
        {
        }

        public virtual void OnNewGameCreated(Game game, object initializerObject)
        {
        }

        public virtual void OnAfterGameLoaded(Game game)
        {
        }

        public virtual void OnGameInitializationFinished(Game game)
        {
        }
    }
}
