using System;
using System.Globalization;
using System.Text.Json;

namespace Evrilin.ServerRules;

/// <summary>
/// Settings of the PvP rules, kept in the same file as <see cref="ClanCapSettings"/>.
/// Off, not the defaults, is what you get when the file is missing or does not carry the keys, so a
/// dedicated server is never opened to PvP by a settings file that did not happen to upload.
/// </summary>
public sealed class PvpRulesSettings
{
    public const string BlockLeaveKey = "pvpBlockLeave";
    public const string TimerKey = "pvpResponseTimer";
    public const string SecondsKey = "pvpResponseSeconds";
    public const int DefaultSeconds = 30;
    public const int FewestSeconds = 10;
    public const int MostSeconds = 300;

    public static readonly PvpRulesSettings Off = new(false, false, DefaultSeconds);

    /// <summary>
    /// Comments and trailing commas are accepted so a hand-edited file still parses.
    /// </summary>
    private static readonly JsonDocumentOptions ReadOptions = new() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

    public PvpRulesSettings(bool blockLeave, bool responseTimer, int seconds)
    {
        BlockLeave = blockLeave;
        ResponseTimer = responseTimer;
        Seconds = Clamp(seconds);
    }

    public bool BlockLeave { get; }
    public bool ResponseTimer { get; }
    public int Seconds { get; }

    /// <summary>
    /// For example, 5 becomes 10 and 1000 becomes 300.
    /// </summary>
    public static int Clamp(int seconds) => Math.Max(FewestSeconds, Math.Min(MostSeconds, seconds));

    /// <summary>Reads the three keys; an empty, malformed or non-object file gives <see cref="Off"/>.</summary>
    public static PvpRulesSettings Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Off;
        }

        try
        {
            using var document = JsonDocument.Parse(json, ReadOptions);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return Off;
            }

            // Per key rather than the whole file failing over, so a corrupt seconds value does not
            // switch the timer off with it.
            var seconds = root.TryGetProperty(SecondsKey, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var parsed)
                ? parsed
                : DefaultSeconds;

            // A seconds value of 30.5, a string or one too large for int falls back to 30 before
            // clamping.
            return new PvpRulesSettings(Flag(root, BlockLeaveKey), Flag(root, TimerKey), seconds);
        }
        catch (JsonException)
        {
            // Malformed JSON turns off all three keys, not only the damaged one.
            return Off;
        }
    }

    /// <summary>
    /// Only the JSON literal true turns a rule on. The string "true" or 1 reads as off, unlike the
    /// clan cap reader, which accepts a quoted value.
    /// </summary>
    private static bool Flag(JsonElement root, string key) =>
        root.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.True;

    public string Describe() =>
        "PvP block leaving " + (BlockLeave ? "on" : "off") + ", PvP response timer "
        + (ResponseTimer ? Seconds.ToString(CultureInfo.InvariantCulture) + " seconds" : "off");
}
