// Stand-in for the engine's network state: whether this process runs as a dedicated server.
namespace TaleWorlds.MountAndBlade
{
    public static class GameNetwork
    {
        public static bool IsDedicatedServer { get; internal set; }
    }
}
