// Stand-in for the coop framework's facts about the mod build: its version, and whether the naval
// expansion is on for this session.
using System.Reflection;

namespace GameInterface.Services.Modules
{
    public static class ModInformation
    {
        public static bool IsNavalEnabled { get; set; }

        public static string BuildVersion =>
            typeof(ModInformation).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
    }
}
