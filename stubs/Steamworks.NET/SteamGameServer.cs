// Stand-in for Steam's game-server API: with no Steam client the server never logs on.
namespace Steamworks
{
    public static class SteamGameServer
    {
        public static bool BLoggedOn() => false;
    }
}
