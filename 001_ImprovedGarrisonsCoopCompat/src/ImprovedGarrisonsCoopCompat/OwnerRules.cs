using System;
using System.Collections.Generic;
using System.Linq;

namespace ImprovedGarrisonsCoopCompat
{
    // The decisions behind the fixes. They do not use the game or CoopModPatch, so they can be
    // checked on their own.
    internal static class OwnerRules
    {
        // A town's settings are dropped when it has an owner on either side and the clan changed.
        public static bool DropsSettings(object newClan, object oldClan)
        {
            // Both null, or the same clan, keeps the settings. A town going from no clan to a
            // clan, or back, drops them.
            return (newClan != null || oldClan != null) && !ReferenceEquals(newClan, oldClan);
        }

        // The ids IG packs for CopyToSpecificGarrisons, joined by semicolons.
        public static List<string> SplitIds(string ids)
        {
            // "a;;b;" gives a and b: empty pieces are dropped, and null or empty input gives an
            // empty list.
            return string.IsNullOrEmpty(ids)
                ? new List<string>()
                : ids.Split(';').Where(id => id.Length > 0).ToList();
        }

        // The id whose garrison is owned by another clan, or null when all belong to `clan`.
        // An id that is not a town counts as unchecked.
        public static string FirstForeignTarget(IEnumerable<string> ids, Func<string, ValueTuple<bool, object>> lookup, object clan)
        {
            foreach (var id in ids)
            {
                var found = lookup(id);
                // Owners are compared by reference. An id the lookup marks false is skipped, so it
                // is never reported as the foreign one.
                if (found.Item1 && found.Item2 != clan)
                    return id;
            }
            return null;
        }

        // The towns or castles of `clan` that another garrison's settings are copied to, for IG's
        // CopyAll, leaving out the source itself.
        public static List<string> CopyAllTargets(IEnumerable<ValueTuple<string, bool, object>> settlements, string sourceId, string mode, object clan)
        {
            // Any mode but "castles", null included, selects towns.
            var castles = mode == "castles";
            return settlements
                .Where(s => s.Item2 == castles && s.Item3 == clan && s.Item1 != sourceId)
                .Select(s => s.Item1)
                .ToList();
        }
    }
}
