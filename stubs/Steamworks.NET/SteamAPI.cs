// Stand-in for the Steam API: no Steam client runs on this machine, so it never starts.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => false;

        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
        }
    }
}
