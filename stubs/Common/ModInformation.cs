// Stand-in for the coop framework's facts about this game process: whether it runs as the server or
// as a client, the mod build's version, and whether the naval expansion is on.
namespace Common
{
    public static class ModInformation
    {
        // Set when the framework's server is made.
        public static bool IsServer { get; set; }

        public static bool IsClient => !IsServer;

        // Whether the naval expansion is on for this session.
        public static bool IsNavalEnabled { get; set; }

        public static string BuildVersion =>
            System.Reflection.CustomAttributeExtensions.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>(typeof(ModInformation).Assembly)?.InformationalVersion;
    }
}
