using System.Text.Json;
using System.Text.Json.Serialization;

namespace DedicatedServer;

// The server's single config: the POCO and the options its reader uses.
public sealed class ServerConfigData
{
    public const int DefaultPort = 4200;

    // Defaults below are the reader's value for each key when it is absent.
    public string? SaveName { get; set; }
    public string? Password { get; set; }

    /// <summary>True for a usable server port (1..65535).</summary>
    public static bool IsValidJoinPort(int port) => port >= 1 && port <= 65535;
    public string? Mode { get; set; }

    public string? DevModuleRoot { get; set; }

    public string[]? Modules { get; set; }

    /// <summary>True when the list, ignoring blanks and the Coop/CoopNightly/DedicatedServer.* entries, holds Native
    /// but differs from the default Native, SandBoxCore, Sandbox sequence (case-insensitive).</summary>
    public static bool IsCustomModuleList(string[]? modules)
    {
        // Order matters. ["Coop","native","sandboxcore","SandBox"] gives false, and
        // ["Native","Sandbox","SandBoxCore"] gives true.
        string[] defaults = { "Native", "SandBoxCore", "Sandbox" };
        List<string> ids = new();
        foreach (string? entry in modules ?? Array.Empty<string>())
        {
            string? id = entry?.Trim();
            if (string.IsNullOrEmpty(id)
                || string.Equals(id, "Coop", StringComparison.OrdinalIgnoreCase)
                || string.Equals(id, "CoopNightly", StringComparison.OrdinalIgnoreCase)
                || id.StartsWith("DedicatedServer.", StringComparison.OrdinalIgnoreCase))
                continue;
            ids.Add(id);
        }
        // A list without Native, including a null or empty one, is never custom.
        if (!ids.Exists(id => string.Equals(id, "Native", StringComparison.OrdinalIgnoreCase)))
            return false;
        // Extra or missing entries make the list custom without comparing names.
        if (ids.Count != defaults.Length)
            return true;
        for (int i = 0; i < defaults.Length; i++)
        {
            if (!string.Equals(ids[i], defaults[i], StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A missing key leaves 5 minutes.
    /// </summary>
    public int AutosaveMinutes { get; set; } = 5;

    public string? SavePath { get; set; }

    /// <summary>
    /// A missing key leaves DefaultPort, 4200.
    /// </summary>
    public int Port { get; set; } = DefaultPort;

    /// <summary>
    /// Steam and LogFile default to on; the Trace and other flags default to off.
    /// </summary>
    public bool Steam { get; set; } = true;

    public bool LogFile { get; set; } = true;

    public bool TraceTick { get; set; }
    public bool TracePublish { get; set; }
    public bool TraceBandits { get; set; }

    public bool SkipLateAi { get; set; }

    public bool ReplayHero { get; set; }

    public bool Terrain { get; set; }

    public string? Scene { get; set; }

    // Retired keys: moved to the command line or to mod-config.json.
    public static readonly string[] RelocatedToCommandLine = { "userDir" };
    public static readonly string[] RelocatedToModConfig =
    {
        "playerReceivedDamage", "playerTroopsReceivedDamage", "combatAIDifficulty", "recruitmentDifficulty",
        "playerMapMovementSpeed", "stealthAndDisguiseDifficulty", "persuasionSuccessChance", "clanMemberDeathChance",
        "battleDeath", "birthAndDeath", "autoAllocateClanMemberPerks",
    };

    // Unknown keys are kept.
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? UnknownKeys { get; set; }

    /// <summary>Parser configuration — callers pass the same options to JsonSerializer.Deserialize.</summary>
    public static readonly JsonSerializerOptions ReaderOptions = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Converters = { new EmptyStringAsNull() },
    };

    // Absent and empty string both mean absent.
    private sealed class EmptyStringAsNull : JsonConverter<string?>
    {
        /// <summary>
        /// Only an exact empty string becomes null; " " is kept as it is.
        /// </summary>
        public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A number or other non-string token makes GetString throw instead of converting.
            string? value = reader.GetString();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
            => writer.WriteStringValue(value);
    }
}
