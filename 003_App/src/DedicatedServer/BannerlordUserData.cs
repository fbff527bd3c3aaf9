/*
 * Works out where the game's per-user data lives and where the co-op folders sit below it. Root is
 * resolved once: it tries the EngineResolver delegate, then the Documents folder (or HOME) plus
 * ApplicationName, and caches the outcome, null included. CoopDataDir and ServerDir build on Root
 * and stay null whenever it is null. ResolveModConfigDir picks the folder used for
 * mod-config.json.
 */
using System;
using System.IO;

namespace DedicatedServer
{
    public static class BannerlordUserData
    {
        public const string ApplicationName = "Mount and Blade II Bannerlord";
        public const string CoopDataFolderName = "CoopData";
        public const string ServerFolderName = "DedicatedServer";
        public const string ModConfigFileName = "mod-config.json";
        public const string BlankSaveFile = "default_new_game.sav";
        public const string WarSailsBlankSaveFile = "default_new_game_warsails.sav";
        public const string ConfigFileName = "server-config.json";
        private static string rootPath;
        private static bool rootResolved;

        /// <summary>
        /// Must be assigned before Root is first read; later assignments are never consulted
        /// because the result is cached.
        /// </summary>
        public static Func<string> EngineResolver;

        public static string BlankSaveFor(bool warSails) => warSails ? WarSailsBlankSaveFile : BlankSaveFile;

        public static string Root
        {
            get
            {
                if (rootResolved)
                {
                    return rootPath;
                }
                // The flag is set before any attempt, so a failed or null result is also cached
                // and lookup never reruns.
                rootResolved = true;
                try
                {
                    var engine = EngineResolver?.Invoke();
                    if (!string.IsNullOrEmpty(engine))
                    {
                        // Trailing separators are trimmed, so "/home/u/bl/" becomes "/home/u/bl"
                        // and later Path.Combine calls give clean paths.
                        rootPath = Path.GetFullPath(engine).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        return rootPath;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"[BannerlordUserData] Engine userdata lookup failed: {exception.Message} — trying Documents fallback.");
                }
                try
                {
                    var docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    if (string.IsNullOrEmpty(docs))
                    {
                        // Used when MyDocuments comes back empty.
                        docs = Environment.GetEnvironmentVariable("HOME");
                    }
                    if (!string.IsNullOrEmpty(docs))
                    {
                        // For docs "/home/u/Documents" this gives "/home/u/Documents/Mount and
                        // Blade II Bannerlord".
                        rootPath = Path.Combine(Path.GetFullPath(docs), ApplicationName);
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"[BannerlordUserData] Documents fallback failed: {exception.Message}.");
                }
                return rootPath;
            }
        }

        /// <summary>
        /// With that Root, CoopDataDir is ".../Mount and Blade II Bannerlord/CoopData" and
        /// ServerDir adds "/DedicatedServer".
        /// </summary>
        public static string CoopDataDir => Root == null ? null : Path.Combine(Root, CoopDataFolderName);

        public static string ServerDir => CoopDataDir == null ? null : Path.Combine(CoopDataDir, ServerFolderName);

        /// <summary>
        /// Precedence: a non-blank COOP_CONFIG_DIR returned as given, then dataDir if it already
        /// holds mod-config.json, then CoopDataDir, then dataDir.
        /// </summary>
        public static string ResolveModConfigDir(string dataDir)
        {
            var explicitDir = Environment.GetEnvironmentVariable("COOP_CONFIG_DIR");
            if (!string.IsNullOrWhiteSpace(explicitDir))
            {
                return explicitDir;
            }
            try
            {
                if (!string.IsNullOrEmpty(dataDir) && File.Exists(Path.Combine(dataDir, ModConfigFileName)))
                {
                    return dataDir;
                }
            }
            catch
            {
                // If the existence check throws, dataDir is returned without trying CoopDataDir.
                return dataDir;
            }
            return CoopDataDir ?? dataDir;
        }
    }
}
