// Stand-in for the coop framework's Steam game-server state.
using Steamworks;

namespace Coop.Steam
{
    public static class SteamGameServerBoot
    {
        public static bool IsLoggedOn => SteamGameServer.BLoggedOn();
    }
}
