// Stand-in for the engine's debug log: a printed line goes to the trace listeners, not the console.
namespace TaleWorlds.Library
{
    public static class Debug
    {
        public enum DebugColor
        {
            White,
        }

        public static void Print(string message, int logLevel = 0, DebugColor color = DebugColor.White, ulong debugFilter = 17592186044416UL)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
