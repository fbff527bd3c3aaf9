// Stand-in for the engine's file-system settings as the coop framework carries them in its own
// assembly: the platform and application kind, and whether they are set.
namespace TaleWorlds.Core
{
    internal static class PlatformFilePath
    {
        internal static ApplicationPlatform ExecutableDirectory;

        internal static ApplicationType ApplicationType;

        internal static int IsFileSystemInitialized;
    }
}
