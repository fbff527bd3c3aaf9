// Stand-in for the engine's utilities: quitting ends the running game, and with it the starter's
// main loop.
using TaleWorlds.Core;

namespace TaleWorlds.Engine
{
    public static class Utilities
    {
        internal static bool QuitRequested { get; set; }

        public static void QuitGame()
        {
            Game.Current = null;
            QuitRequested = true;
        }
    }
}
