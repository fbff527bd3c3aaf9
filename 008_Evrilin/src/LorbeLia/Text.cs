using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;

namespace LorbeLia
{
    /// <summary>Small helpers shared by the command classes.</summary>
    internal static class Text
    {
        public const string End = "EVRILIN_END";
        public const string NoCampaign = "EVRILIN_ERROR no campaign is running.";

        public static string I(int v) => v.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// At most two decimals and never a comma: 3.5 gives "3.5" and 2.0 gives "2".
        /// </summary>
        public static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
        public static string B(bool v) => v ? "1" : "0";

        /// <summary>
        /// '|' is the field separator in Line. Control characters and line separators become
        /// spaces, so a value cannot split a line.
        /// </summary>
        public static string Clean(string s) =>
            Regex.Replace((s ?? "").Replace('|', '/'), @"[\p{Cc}\u2028\u2029]", " ").Replace("@DS@", "@DS ").Trim();

        /// <summary>
        /// Fields are not escaped, so free text should pass through Clean first.
        /// </summary>
        public static string Line(params string[] fields) => string.Join("|", fields);

        /// <summary>
        /// Ends a reply: the lines, then the terminator the tool waits for.
        /// Built by joining rather than by "+=", so a long listing costs one allocation.
        /// </summary>
        public static string Lines(List<string> lines)
        {
            // Appends End to the caller's list.
            lines.Add(End);
            return string.Join("\n", lines);
        }

        public static int Clamp(int v, int min, int max) => v < min ? min : (v > max ? max : v);

        public static string Set(Hero hero, string what, int old, int now) =>
            "EVRILIN_SET hero=" + hero.StringId + " what=" + what + " old=" + I(old) + " new=" + I(now);

        public static bool TryInt(List<string> args, int index, int min, int max, out int value)
        {
            value = 0;
            // Bounds are inclusive. False for a missing, unparsable or out-of-range value.
            return args.Count > index && int.TryParse(args[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                && value >= min && value <= max;
        }

        /// <summary>
        /// Finds a hero by the id the tool writes. Ordinal, because these ids are case-sensitive.
        /// An id that starts with "Hero_" is also looked up without that prefix, and only when
        /// nothing is found is the id looked up again ignoring case.
        /// </summary>
        public static Hero FindHero(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            Hero found = ById(id, StringComparison.Ordinal);
            if (found == null && id.StartsWith("Hero_", StringComparison.Ordinal))
                found = ById(id.Substring(5), StringComparison.Ordinal);
            // The case-insensitive lookup uses the full id, never the stripped one.
            return found ?? ById(id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Living heroes are searched first, so a dead hero is found only when no living hero has
        /// that id.
        /// </summary>
        private static Hero ById(string id, StringComparison comparison) =>
            Hero.AllAliveHeroes.FirstOrDefault(h => string.Equals(h.StringId, id, comparison))
            ?? Hero.DeadOrDisabledHeroes.FirstOrDefault(h => string.Equals(h.StringId, id, comparison));

        public static bool TryHero(List<string> args, string usage, out Hero hero, out string error)
        {
            hero = null;
            error = "";
            if (args.Count < 1) { error = "Usage: " + usage; return false; }
            if (Campaign.Current == null) { error = NoCampaign; return false; }
            hero = FindHero(args[0]);
            // The id is cleaned before it is echoed, so it cannot break the reply's format.
            if (hero == null) { error = "EVRILIN_ERROR hero '" + Clean(args[0]) + "' not found."; return false; }
            return true;
        }

        /// <summary>
        /// Writes the list to &lt;name&gt;.txt in the out folder and answers with the one line the
        /// tool reads, rather than every line of the list.
        /// </summary>
        public static string ToFile(string name, List<string> lines)
        {
            string folder = OutFolder();
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".txt");

            // Written under a temp name and renamed, so a tool that reads the file after the
            // line arrives never sees half of it.
            string temp = file + ".tmp";
            // Appends End to the caller's list. The count in the reply leaves it out.
            lines.Add(End);
            File.WriteAllText(temp, string.Join("\n", lines), new UTF8Encoding(false));
            // The two-argument File.Move throws when the target exists, so the old file goes
            // first.
            if (File.Exists(file)) File.Delete(file);
            File.Move(temp, file);

            return "EVRILIN_FILE|" + name + "|" + file + "|" + I(lines.Count - 1) + "\n" + End;
        }

        // Where the reply files go. The launcher can hand over the server-data folder in an
        // environment variable, read at the point of use. Otherwise the folder is "out", two
        // levels above the loaded assembly's folder, and only failing that, the working directory.
        private static string OutFolder()
        {
            // Read on every call, so a new value takes effect without a restart.
            string dataDir = Environment.GetEnvironmentVariable("EVRILIN_SERVER_DATA_DIR");
            if (!string.IsNullOrWhiteSpace(dataDir))
                return Path.Combine(dataDir.Trim(), "calvalix-out");

            string assembly = typeof(Text).Assembly.Location;
            if (!string.IsNullOrEmpty(assembly))
            {
                // For example, an assembly at /a/b/c/x.dll gives /a/out.
                DirectoryInfo up = Directory.GetParent(Path.GetDirectoryName(assembly))?.Parent;
                if (up != null)
                    return Path.Combine(up.FullName, "out");
            }

            // Location is empty for an assembly loaded from bytes.
            return Path.Combine(Environment.CurrentDirectory, "calvalix-out");
        }

        /// <summary>
        /// The game's hero lists can hold null, so the find commands skip nulls rather than
        /// throwing on them.
        /// </summary>
        public static IEnumerable<T> NotNull<T>(IEnumerable<T> items) where T : class =>
            items.Where(i => i != null);
    }
}
