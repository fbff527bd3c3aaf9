using System.Text.Json;

namespace DedicatedServer;

/// <summary>Reads the module header section of a Bannerlord save WITHOUT loading the save graph.</summary>
internal static class SaveModulePreflight
{
    /// <summary>Module ids of a save, or null when the header cannot be read.</summary>
    internal static HashSet<string>? ReadSaveModules(string savePath)
    {
        try
        {
            using FileStream stream = File.OpenRead(savePath);
            using BinaryReader reader = new(stream);
            // Layout: a little-endian Int32 length, followed by that many bytes of UTF-8 JSON. A
            // file shorter than 4 bytes throws EndOfStreamException, an IOException, and gives
            // null.
            int metaLength = reader.ReadInt32();
            // Zero, negative, or past-end lengths give null before any large read.
            if (metaLength <= 0 || metaLength > stream.Length - sizeof(int))
                return null;
            string meta = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(metaLength));
            using JsonDocument header = JsonDocument.Parse(meta);
            // Property names here are case-sensitive.
            if (!header.RootElement.TryGetProperty("List", out JsonElement list)
                || !list.TryGetProperty("Modules", out JsonElement modules))
                return null;
            // "Native; SandBox;;NavalDLC" gives {Native, SandBox, NavalDLC}. A non-string Modules
            // value throws InvalidOperationException, which is caught and gives null.
            return new HashSet<string>(
                (modules.GetString() ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>Message when the save's NavalDLC membership contradicts the war-sails setting,
    /// otherwise null (also when the header cannot be read).</summary>
    internal static string? FindWarSailsMismatch(bool warSails, string savePath)
    {
        HashSet<string>? modules = ReadSaveModules(savePath);
        // An unreadable header reports no mismatch, so the launch is not refused on this check.
        if (modules is null)
            return null;
        bool saveHasNavalDLC = modules.Contains(WarSailsSetting.ModuleId);
        if (saveHasNavalDLC == warSails)
            return null;
        return warSails
            ? $"save {savePath} was not created with NavalDLC, and War Sails is on. A campaign can't gain NavalDLC later."
            : $"save {savePath} was created with NavalDLC, and War Sails is off. A NavalDLC campaign can't load without it.";
    }
}
