// Stand-in for the engine's debug output, which the game sets to fit where it runs.
namespace TaleWorlds.Library
{
    public interface IDebugManager
    {
        void Print(string message, int logLevel, Debug.DebugColor color, ulong debugFilter);
    }
}
