using System.Text.Json;
using App;

namespace DedicatedServer
{
    /// <summary>
    /// The server's config: server-config.json in the data folder that the launcher passes as
    /// BANNERLORD_USER_DIR (without it, the launcher's default data folder). A missing file leaves
    /// every setting at its default; a file that does not parse ends the process with code 2.
    /// </summary>
    public static class DsConfig
    {
        public const string UserDirVariable = "BANNERLORD_USER_DIR";

        public static string UserDir { get; private set; }

        public static ServerConfigData Current { get; private set; }

        public static void Load()
        {
            string dir = Environment.GetEnvironmentVariable(UserDirVariable);
            UserDir = string.IsNullOrWhiteSpace(dir) ? BannerlordUserData.ServerDir : Path.GetFullPath(dir);
            string path = Path.Combine(UserDir, BannerlordUserData.ConfigFileName);
            try
            {
                Current = File.Exists(path)
                    ? JsonSerializer.Deserialize<ServerConfigData>(File.ReadAllText(path), ServerConfigData.ReaderOptions) ?? new ServerConfigData()
                    : new ServerConfigData();
            }
            catch (Exception e) when (e is JsonException || e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                Console.WriteLine($"{Protocol.LogPrefix}FATAL: could not read {path}: {e.Message}");
                ExitScheduler.Shutdown(2);
                return;
            }
            foreach (string key in Current.UnknownKeys?.Keys ?? Enumerable.Empty<string>())
            {
                if (ServerConfigData.RelocatedToCommandLine.Contains(key, StringComparer.OrdinalIgnoreCase))
                {
                    Console.WriteLine($"{Protocol.LogPrefix}\"{key}\" in {path} is no longer read; the launcher's --data-dir picks the data folder.");
                }
            }
        }
    }
}
