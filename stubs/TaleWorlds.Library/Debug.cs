// Stand-in for the engine's debug log: a printed line goes to the trace listeners, not the console.
namespace TaleWorlds.Library
{
    public static class Debug
    {
        public enum DebugColor
        {
            White,
        }

        // The game's debug manager, when it sets one, takes the printed lines instead.
        public static IDebugManager DebugManager { get; set; }

        public static void Print(string message, int logLevel = 0, DebugColor color = DebugColor.White, ulong debugFilter = 17592186044416UL)
        {
            if (DebugManager != null)
            {
                DebugManager.Print(message, logLevel, color, debugFilter);
                return;
            }
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
