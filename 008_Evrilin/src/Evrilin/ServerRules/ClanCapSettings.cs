using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evrilin.ServerRules;

/// <summary>
/// Settings of the clan cap, read from the server data directory (EVRILIN_SERVER_DATA_DIR) when it is set.
/// Off, not wide-open, is the default when the file is missing or empty.
/// </summary>
public sealed class ClanCapSettings
{
    public const string FileName = "evrilin-server-tools.json";
    public const string MaxKey = "maxClansPerKingdom";
    public const string MercenaryKey = "countMercenaries";
    public const int Highest = 500;
    public const string ServerDataDirVariable = "EVRILIN_SERVER_DATA_DIR";

    public static readonly ClanCapSettings Off = new(0, false);

    public ClanCapSettings(int maxClans, bool countMercenaries)
    {
        // Clamped to 0..Highest: -3 becomes 0 (off) and 900 becomes 500.
        MaxClans = maxClans < 0 ? 0 : maxClans > Highest ? Highest : maxClans;
        CountMercenaries = countMercenaries;
    }

    public int MaxClans { get; }
    public bool CountMercenaries { get; }

    public bool Enabled => MaxClans > 0;

    /// <summary>
    /// Non-mercenary clans always count. Mercenaries count only when CountMercenaries is set.
    /// </summary>
    public bool Counts(bool mercenary) => CountMercenaries || !mercenary;

    /// <summary>
    /// A clan already counted is never refused, so it passes at the cap. With MaxClans 3, a new
    /// counting clan is refused at 3 counted and let in at 2.
    /// </summary>
    public bool Refuses(int counted, bool joinCounts, bool alreadyCounted) =>
        Enabled && joinCounts && !alreadyCounted && counted >= MaxClans;

    /// <summary>
    /// The file sits in the server data directory when one is given, otherwise under the Co-op
    /// dedicated server data in the documents folder.
    /// </summary>
    public static string PathIn(string documents, string? serverDataDirectory)
    {
        if (!string.IsNullOrWhiteSpace(serverDataDirectory))
        {
            // Whitespace alone counts as no directory. A given directory is trimmed before use.
            return Path.Combine(serverDataDirectory.Trim(), FileName);
        }

        return Path.Combine(documents, "Mount and Blade II Bannerlord", "CoopData", "DedicatedServer", FileName);
    }

    /// <summary>
    /// Reads only the two keys this needs, so the rest of a hand edited file (tabs, comments) is ignored.
    /// </summary>
    public static ClanCapSettings Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Off;
        }

        // The key ignores case, the value may be quoted, and the first occurrence anywhere in the
        // text wins. A number too large for int fails TryParse and gives 0, leaving the cap off.
        var maxMatch = Regex.Match(json, "\"" + MaxKey + "\"\\s*:\\s*\"?(-?\\d+)", RegexOptions.IgnoreCase);
        var mercenaryMatch = Regex.Match(json, "\"" + MercenaryKey + "\"\\s*:\\s*\"?(true|false)", RegexOptions.IgnoreCase);

        var max = maxMatch.Success && int.TryParse(maxMatch.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
        // Anything but true, including a missing key, leaves mercenaries uncounted.
        var mercenaries = mercenaryMatch.Success && mercenaryMatch.Groups[1].Value.Equals("true", StringComparison.OrdinalIgnoreCase);

        return new ClanCapSettings(max, mercenaries);
    }

    public string Describe() => Enabled
        ? "max " + MaxClans.ToString(CultureInfo.InvariantCulture) + " clans per kingdom" + (CountMercenaries ? ", mercenaries count" : ", mercenaries do not count")
        : "no limit";
}

/// <summary>
/// The cross-save rewrite of WotR's mercenary market. Kept pure, so it can be tested without the game.
/// </summary>
public static class MlwRecruitRules
{
    public const string BasicRoot = "_basic_root";
    public const string EliteRoot = "_elite_root";

    /// <summary>Whether the id starts with one of WotR's custom root prefixes.</summary>
    public static bool IsCustomId(string? stringId) =>
        stringId is not null && (stringId.StartsWith(BasicRoot, StringComparison.Ordinal) || stringId.StartsWith(EliteRoot, StringComparison.Ordinal));

    /// <summary>
    /// Rewrites cart entries whose elite troop no longer matches its slot to the troop that sits in the
    /// slot now, and records each replacement in <paramref name="mapped"/>.
    /// </summary>
    /// <param name="unknownCustom">A cart troop carries a custom root id that the world does not know.</param>
    public static MlwCartEntry[] Rewrite(IReadOnlyList<MlwCartEntry> cart, IMlwRecruitWorld world, List<MlwMapped> mapped, out bool unknownCustom)
    {
        unknownCustom = false;
        // The output is a copy, so the caller's cart is not changed.
        var output = cart.ToArray();
        // A slot is rewritten at most once. The first matching entry claims it, and later entries
        // for the same hero and index keep their troop.
        var settled = new HashSet<(string HeroId, int Index)>();
        for (var i = 0; i < output.Length; i++)
        {
            var (hero, troop, index) = output[i];
            var elite = false;
            var troopKnown = troop is not null && world.TryCartTroop(troop, out elite);

            // Unlike IsCustomId, this finds the root markers anywhere in the id, not only as a
            // prefix. Only troops the world does not recognise raise the flag.
            if (!troopKnown && troop is not null && (troop.Contains(BasicRoot, StringComparison.Ordinal) || troop.Contains(EliteRoot, StringComparison.Ordinal)))
            {
                unknownCustom = true;
            }

            // Entries with no hero, an out-of-range index or a slot the world cannot resolve stay
            // as they were. They can still have raised unknownCustom above.
            if (hero is null || index < 0 || index >= world.SlotCount(hero) || !world.TrySlotTroop(hero, index, out var native, out var slotElite))
            {
                continue;
            }

            // Still the troop it was, so leave it alone. Marking it settled keeps a later line for the
            // same slot from being rewritten.
            if (troopKnown && world.SameTroop(troop, hero, index))
            {
                settled.Add((hero, index));
                continue;
            }

            // Only an elite cart troop on a slot that is now non-elite is rewritten. TryCartTroop
            // is called only for a non-null troop, so elite true means troop is set.
            if (elite && !slotElite && native is not null && settled.Add((hero, index)))
            {
                output[i] = new MlwCartEntry(hero, native, index);
                mapped.Add(new MlwMapped(i, hero, index, native, troop!));
            }
        }

        return output;
    }

    /// <summary>
    /// Moves troops bought under the native id back to the custom id they replaced, for each mapped
    /// entry whose slot is gone, sharing the gained experience evenly. Returns how many were moved.
    /// </summary>
    public static int Swap(IReadOnlyList<MlwMapped> mapped, IReadOnlyDictionary<string, (int Count, int Xp)> before, IMlwRecruitWorld world, IMlwRoster roster)
    {
        var replaced = 0;
        foreach (var group in mapped.GroupBy(m => m.NativeId))
        {
            var native = group.Key;
            // Every native id in mapped needs an entry in before, or the indexer throws. This is
            // how many of that troop the roster gained since the snapshot.
            var lost = roster.Count(native) - before[native].Count;
            var retargets = group.Where(m => !world.TrySlotTroop(m.HeroId, m.Index, out _, out _)).ToList();
            // With nothing gained (0 or negative), grant is 0 and the loop is skipped, so the
            // division below never has a zero divisor.
            var grant = Math.Max(0, Math.Min(lost, retargets.Count));
            if (grant == 0)
            {
                continue;
            }

            // Experience gained is split with integer division: 100 xp over 3 troops gives 33
            // each. With 3 gained and 2 retargets, 2 troops move and carry 33 each.
            var each = Math.Max(0, roster.Xp(native) - before[native].Xp) / lost;
            for (var n = 0; n < grant; n++)
            {
                roster.Add(retargets[n].CustomId, 1, each);
                roster.Add(native, -1, -each);
                replaced++;
            }
        }

        return replaced;
    }

    /// <summary>
    /// Returns the name of the first null value, or null when every value is set or none are given.
    /// </summary>
    public static string? FirstMissing(params (string Name, object? Value)[] targets)
    {
        foreach (var (name, value) in targets)
        {
            if (value is null)
            {
                return name;
            }
        }

        return null;
    }
}

public readonly record struct MlwCartEntry(string? HeroId, string? TroopId, int Index);

public readonly record struct MlwMapped(int Position, string HeroId, int Index, string NativeId, string CustomId);
