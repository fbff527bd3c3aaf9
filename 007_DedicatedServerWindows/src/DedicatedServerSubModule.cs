/*
 * Hooks the game's module lifecycle to the server code. On load it sets up console output, then
 * calls CoopDriver.InstallResolver before CoopServerHost starts. Each later callback runs its base
 * method first, then forwards ticks, the pre-menu step and game start to CoopServerHost.
 */
using System;
using System.IO;
using System.Text;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace DedicatedServer.Windows
{
    public class DedicatedServerSubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            try
            {
                // Passing false means no byte order mark is written; if the console rejects the
                // encoding, the error is ignored and loading continues.
                Console.OutputEncoding = new UTF8Encoding(false);
            }
            catch (Exception)
            {
            }
            // With AutoFlush on, every write reaches standard output at once instead of waiting in
            // the buffer.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

            CoopDriver.InstallResolver();
            CoopServerHost.OnSubModuleLoad();
        }

        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);
            CoopServerHost.Tick(dt);
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
            CoopServerHost.OnBeforeInitialModuleScreenSetAsRoot();
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            CoopServerHost.OnGameStart();
        }

        public override void OnAfterGameLoaded(Game game)
        {
            base.OnAfterGameLoaded(game);
            // Runs for saved games here and for new games below.
            NavalMapSceneInstaller.Install(game);
        }

        public override void OnNewGameCreated(Game game, object initializerObject)
        {
            base.OnNewGameCreated(game, initializerObject);
            NavalMapSceneInstaller.Install(game);
        }
    }
}
