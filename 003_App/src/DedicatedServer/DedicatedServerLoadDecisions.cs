using TaleWorlds.Library;

namespace DedicatedServer;

/// <summary>
/// How the host treats game versions when it loads a save: a version with no major part is
/// unusable and stands for the protocol's fallback version.
/// </summary>
internal static class DedicatedServerLoadDecisions
{
    internal static ApplicationVersion NormalizedSaveVersion => ApplicationVersion.FromString(Protocol.FallbackBannerlordVersion);

    internal static bool UnsupportedApplicationVersion(ApplicationVersion version) => version.Major <= 0;

    internal static ApplicationVersion NormalizeSaveVersion(ApplicationVersion version) =>
        UnsupportedApplicationVersion(version) ? NormalizedSaveVersion : version;

    /// <summary>
    /// A load migrates the game version when the save's version, an unusable one read as
    /// <paramref name="fallback"/>, differs from the running one, also read that way.
    /// </summary>
    internal static bool IsGameVersionMigration(ApplicationVersion lastLoaded, ApplicationVersion current, ApplicationVersion fallback)
    {
        ApplicationVersion saved = UnsupportedApplicationVersion(lastLoaded) ? fallback : lastLoaded;
        ApplicationVersion running = UnsupportedApplicationVersion(current) ? fallback : current;
        return saved.ToString() != running.ToString();
    }
}
