using System.Text.Json;
using System.Linq;

namespace DedicatedServer;

/// <summary>The coop mod-config switch that loads NavalDLC at boot. Absent/unreadable counts as off.</summary>
internal static class WarSailsSetting
{
    internal const string ModuleId = "NavalDLC";

    // Exit code when the launch is refused.
    internal const int RefusedExitCode = 10;

    // Exit code when the loaded save's module list contradicts the setting.
    internal const int SaveMismatchExitCode = 9;

    // mod-config.json is jsonc: comments and trailing commas are allowed.
    private static readonly JsonDocumentOptions JsoncOptions =
        new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    private const string SectionKey = "modOptions";
    private const string FlagKey = "warSails";

    /// <summary>
    /// The folder is resolved by ResolveModConfigDir: environment, then dataDir, then CoopData.
    /// </summary>
    internal static string ModConfigPath(string? dataDir) =>
        Path.Combine(BannerlordUserData.ResolveModConfigDir(dataDir), "mod-config.json");

    /// <summary>war-sails switch of enabled mod-config; absent, unreadable or malformed counts as off.</summary>
    internal static bool IsOn(string modConfigPath)
    {
        // A missing file counts as off without any read attempt.
        if (!File.Exists(modConfigPath))
            return false;
        try
        {
            // Only IO and access errors map to off; other exceptions propagate.
            return IsOnInJson(File.ReadAllText(modConfigPath));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Reads the modOptions.warSails value; true/false, "true"/"false" in any case, numbers
    /// (non-zero on) are honored — anything else (absent, malformed, other types) counts as off.</summary>
    internal static bool IsOnInJson(string json)
    {
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json, JsoncOptions);
            // Both keys match case-insensitively, and modOptions must be an object.
            if (!TryGetProperty(doc.RootElement, SectionKey, out JsonElement section)
                || !TryGetProperty(section, FlagKey, out JsonElement flag))
                return false;
            return IsTrue(flag);
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// true, " TRUE " and 0.5 are on. "yes", 0, null and arrays are off.
    /// </summary>
    private static bool IsTrue(JsonElement flag) => flag.ValueKind switch
    {
        JsonValueKind.True => true,
        JsonValueKind.String => bool.TryParse(flag.GetString()?.Trim(), out bool parsed) && parsed,
        JsonValueKind.Number => flag.TryGetDouble(out double number) && number != 0,
        _ => false,
    };

    /// <summary>True when the Modules list carries NavalDLC as an exact id (trimmed, case-insensitive);
    /// prefixed imitations do not count.</summary>
    internal static bool IsListedInModules(IEnumerable<string>? configuredModules) =>
        configuredModules is not null && configuredModules.Any(id => string.Equals(id?.Trim(), ModuleId, StringComparison.OrdinalIgnoreCase));

    // Exact-name, first-match, case-insensitive lookup.
    private static bool TryGetProperty(JsonElement element, string name, out JsonElement value)
    {
        // The first case-insensitive match wins when several names differ only by case.
        value = default;
        if (element.ValueKind != JsonValueKind.Object)
            return false;
        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (property.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }
        return false;
    }
}
