/*
 * Immutable server rule settings and their conversion to and from configuration strings. Parse
 * pulls each field out of a JSON text with regular expressions rather than a JSON parser, and
 * falls back per field when a value is absent. The ValueOf and ModeOf pairs map enums to strings
 * case-insensitively, and any unknown string falls back to the Allowed or OfflineOnly default.
 * Describe builds a readable summary for display.
 */
using System;
using System.Text.RegularExpressions;

namespace Evrilin.ServerRules {
    public sealed class ServerRulesSettings {
        public const string UnstuckKey = "unstuck";
        public const string PauseOnJoinKey = "pauseOnJoin";
        public const string FreezeXpKey = "freezeOfflineXp";
        public const string KingdomProtectionKey = "kingdomProtection";

        public const string AllowedValue = "allowed";
        public const string NotInFightsValue = "notInFights";
        public const string HostOnlyValue = "hostOnly";

        public const string OfflineOnlyValue = "offlineOnly";
        public const string AlwaysValue = "always";
        public const string OffValue = "off";

        /// <summary>
        /// Parse uses these same values as its per-field fallbacks, so changing a default here also
        /// means changing it in Parse.
        /// </summary>
        public static readonly ServerRulesSettings Defaults = new ServerRulesSettings(
            UnstuckMode.Allowed,
            pauseOnJoin: true,
            freezeOfflineXp: true,
            kingdomProtection: KingdomProtectionMode.OfflineOnly);

        public ServerRulesSettings(
            UnstuckMode unstuck,
            bool pauseOnJoin,
            bool freezeOfflineXp,
            KingdomProtectionMode kingdomProtection = KingdomProtectionMode.OfflineOnly)
        {
            Unstuck = unstuck;
            PauseOnJoin = pauseOnJoin;
            FreezeOfflineXp = freezeOfflineXp;
            KingdomProtection = kingdomProtection;
        }

        public UnstuckMode Unstuck { get; }
        public bool PauseOnJoin { get; }
        public bool FreezeOfflineXp { get; }
        public KingdomProtectionMode KingdomProtection { get; }

        public static string ValueOf(UnstuckMode mode)
        {
            switch (mode)
            {
                case UnstuckMode.NotInFights: return NotInFightsValue;
                case UnstuckMode.HostOnly: return HostOnlyValue;
                // Allowed and any undefined enum value both map to "allowed".
                default: return AllowedValue;
            }
        }

        public static UnstuckMode ModeOf(string value)
        {
            if (string.Equals(value, NotInFightsValue, StringComparison.OrdinalIgnoreCase)) return UnstuckMode.NotInFights;
            if (string.Equals(value, HostOnlyValue, StringComparison.OrdinalIgnoreCase)) return UnstuckMode.HostOnly;
            // Null, misspelled or unknown strings all give Allowed, because string.Equals with
            // null returns false.
            return UnstuckMode.Allowed;
        }

        public static string ValueOf(KingdomProtectionMode mode)
        {
            switch (mode)
            {
                case KingdomProtectionMode.Always: return AlwaysValue;
                case KingdomProtectionMode.Off: return OffValue;
                default: return OfflineOnlyValue;
            }
        }

        public static KingdomProtectionMode KingdomModeOf(string value)
        {
            if (string.Equals(value, AlwaysValue, StringComparison.OrdinalIgnoreCase)) return KingdomProtectionMode.Always;
            if (string.Equals(value, OffValue, StringComparison.OrdinalIgnoreCase)) return KingdomProtectionMode.Off;
            return KingdomProtectionMode.OfflineOnly;
        }

        public static ServerRulesSettings Parse(string json)
        {
            // Null, empty or whitespace-only input returns the shared Defaults instance.
            if (string.IsNullOrWhiteSpace(json)) return Defaults;

            // Matches the first quoted, letters-only value anywhere in the text, even inside a
            // nested object, and the key itself is matched case-insensitively. For example,
            // "Unstuck": "HOSTONLY" gives HostOnly.
            Match unstuck = Regex.Match(json, "\"unstuck\"\\s*:\\s*\"([A-Za-z]+)\"", RegexOptions.IgnoreCase);
            Match kingdom = Regex.Match(json, "\"kingdomProtection\"\\s*:\\s*\"([A-Za-z]+)\"", RegexOptions.IgnoreCase);

            return new ServerRulesSettings(
                unstuck.Success ? ModeOf(unstuck.Groups[1].Value) : UnstuckMode.Allowed,
                Flag(json, PauseOnJoinKey, true),
                Flag(json, FreezeXpKey, true),
                kingdom.Success ? KingdomModeOf(kingdom.Groups[1].Value) : KingdomProtectionMode.OfflineOnly);
        }

        // A missing flag keeps its old behaviour instead of silently turning it off.
        private static bool Flag(string json, string key, bool fallback)
        {
            // The key is placed into the pattern unescaped, which is fine for the plain-letter
            // keys used here. Both quoted and bare true/false are accepted: "pauseOnJoin": "false"
            // gives false, while a value such as 1 matches nothing and returns the fallback.
            Match match = Regex.Match(json, "\"" + key + "\"\\s*:\\s*\"?(true|false)", RegexOptions.IgnoreCase);
            if (!match.Success) return fallback;
            return match.Groups[1].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public string Describe()
        {
            // The XP freeze is shown as "on" or "off".
            string xp = FreezeOfflineXp ? "on" : OffValue;
            string kingdom;
            switch (KingdomProtection)
            {
                case KingdomProtectionMode.Always: kingdom = AlwaysValue; break;
                case KingdomProtectionMode.Off: kingdom = OffValue; break;
                // OfflineOnly gets its own wording instead of its configuration value
                // "offlineOnly".
                default: kingdom = "left to Coop's own option"; break;
            }
            return "unstuck " + ValueOf(Unstuck) + ", offline XP freeze " + xp + ", player kingdom protection " + kingdom;
        }
    }
}
