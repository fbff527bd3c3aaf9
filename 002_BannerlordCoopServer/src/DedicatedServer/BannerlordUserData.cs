using System.Text.Json;

namespace DedicatedServer;

// Where the dedicated server keeps its user data: <Bannerlord user-data folder>\CoopData\DedicatedServer.
public static class BannerlordUserData
{
    public const string ApplicationName = "Mount and Blade II Bannerlord";
    public const string CoopDataFolderName = "CoopData";
    public const string ServerFolderName = "DedicatedServer";
    public const string ModConfigFileName = "mod-config.json";
    public const string BlankSaveFile = "default_new_game.sav";
    public const string WarSailsBlankSaveFile = "default_new_game_warsails.sav"; // NavalDLC blank save.

    /// <summary>Which blank-campaign save belongs to this launch's NavalDLC intent.</summary>
    public static string BlankSaveFor(bool warSails) =>
        warSails ? WarSailsBlankSaveFile : BlankSaveFile;
    public const string ConfigFileName = "server-config.json";

    private static string? _root;
    private static bool _rootResolved;

    /// <summary>Engine user-folder resolver. Returns null when the engine is absent or has no user folder.</summary>
    public static Func<string?>? EngineResolver;

    public static string? Root
    {
        get
        {
            // The first result is cached even when it is null. EngineResolver must be set before
            // Root is first read.
            if (_rootResolved) return _root;
            // This is set before the lookup, so a throwing resolver is not retried.
            _rootResolved = true;
            try
            {
                // Prefer the engine's user folder when it can be resolved.
                string? configs = EngineResolver?.Invoke();
                if (!string.IsNullOrEmpty(configs))
                {
                    // Trailing separators are trimmed, so "C:\X\" and "C:\X" yield the same root.
                    _root = Path.GetFullPath(configs).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    return _root;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[DedicatedServer] engine user-data lookup failed ({ex.Message}) — falling back to the platform Documents folder");
            }
            // Otherwise use the Documents folder (or HOME).
            try
            {
                string? documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // MyDocuments can be empty on some platforms, hence the HOME fallback.
                if (string.IsNullOrEmpty(documents)) documents = Environment.GetEnvironmentVariable("HOME");
                // If both are empty, Root, CoopDataDir and ServerDir stay null.
                if (!string.IsNullOrEmpty(documents))
                    _root = Path.Combine(Path.GetFullPath(documents), ApplicationName);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[DedicatedServer] could not resolve Bannerlord's user-data folder ({ex.Message})");
            }
            return _root;
        }
    }

    /// <summary>CoopData folder under the user-data root, or null.</summary>
    public static string? CoopDataDir => Root is { } root ? Path.Combine(root, CoopDataFolderName) : null;

    public static string? ServerDir => CoopDataDir is { } dir ? Path.Combine(dir, ServerFolderName) : null;

    /// <summary>Resolve the mod-config location: the env override first, then the server's own folder if it
    /// already holds the config, otherwise the CoopData folder.</summary>
    public static string ResolveModConfigDir(string? dataDir)
    {
        string? env = Environment.GetEnvironmentVariable("COOP_DATA_DIR");
        // The override is returned as given and not normalised; whitespace-only values are
        // ignored.
        if (!string.IsNullOrWhiteSpace(env)) return env;
        try
        {
            if (!string.IsNullOrEmpty(dataDir) && File.Exists(Path.Combine(dataDir, ModConfigFileName)))
                return dataDir;
        }
        catch { return dataDir; }
        // With no resolvable root this falls back to dataDir, which may itself be null.
        return CoopDataDir ?? dataDir;
    }
}
