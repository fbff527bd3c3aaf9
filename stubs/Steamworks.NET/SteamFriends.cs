// Stand-in for Steam's friends API: with no Steam client there is no signed-in persona.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() => string.Empty;
    }
}
