/*
 * Helpers for server-side log output and player lookups. LogLine flattens text to a single line,
 * and LogThrottle rate-limits messages per key using a dictionary it locks on every call.
 * OfflineHeroes and PlayerKingdoms turn (item, isBot) pairs into sets of items that belong to
 * human players. KingdomProtectionRule decides whether a war declaration is blocked. Apart from
 * the throttle's own map, these helpers share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evrilin.ServerRules {
    public static class LogLine {
        public static string Clean(string text) {
            // Null becomes an empty string. Control characters and the Unicode line and paragraph
            // separators become spaces, so a single entry cannot split into several lines. The
            // literal "@DS@" is broken by turning its last character into a space.
            return Regex.Replace(text ?? "", @"[\p{Cc}\u2028\u2029]", " ").Replace("@DS@", "@DS ");
        }
    }

    public sealed class LogThrottle {
        private readonly TimeSpan _gap;
        private readonly Dictionary<string, DateTime> _last = new Dictionary<string, DateTime>(StringComparer.Ordinal);

        public LogThrottle(TimeSpan gap) { _gap = gap; }

        public bool Allow(string key, DateTime now) {
            lock (_last) {
                DateTime prev;
                // A key seen less than the gap ago is refused without updating its time, so the
                // window counts from the last allowed entry. With a 10s gap: allowed at 0s,
                // refused at 5s, allowed again at 10s. A null key shares the slot of "".
                if (_last.TryGetValue(key ?? "", out prev) && now - prev < _gap) return false;
                // Once more than 1000 keys are stored, the whole map is dropped. This bounds
                // memory but lets every key through once more.
                if (_last.Count > 1000) _last.Clear();
                _last[key ?? ""] = now;
                return true;
            }
        }
    }

    public static class OfflineHeroes {
        public static HashSet<T> Build<T>(IEnumerable<(T hero, bool isBot)> players) where T : class {
            HashSet<T> botHeroes = new HashSet<T>();
            HashSet<T> humanHeroes = new HashSet<T>();
            foreach ((T hero, bool isBot) in players) {
                if (hero == null) continue;
                if (isBot) botHeroes.Add(hero);
                else humanHeroes.Add(hero);
            }
            // A hero that appears both as a bot and as a human is removed, so bot ownership wins.
            humanHeroes.ExceptWith(botHeroes);
            return humanHeroes;
        }

        // Keeps the last set when a read fails.
        public static HashSet<T> Refresh<T>(HashSet<T> last, Func<IEnumerable<(T hero, bool isBot)>> read, out Exception error) where T : class {
            try {
                // The sequence is enumerated inside the try, so a failure during enumeration also
                // keeps the previous set.
                var players = new List<(T hero, bool isBot)>(read());
                error = null;
                return Build(players);
            } catch (Exception wentWrong) {
                error = wentWrong;
                return last;
            }
        }

        public static List<object> Snapshot(IEnumerable items) {
            // A collection is copied in a single CopyTo call. Any other enumerable is walked item
            // by item.
            if (items is ICollection collection) {
                object[] copy = new object[collection.Count];
                collection.CopyTo(copy, 0);
                return new List<object>(copy);
            }
            var list = new List<object>();
            foreach (object item in items) list.Add(item);
            return list;
        }
    }

    public static class KingdomProtectionRule {
        // Only a war declared on a player's kingdom by a non-player kingdom is blocked.
        public static bool Blocks(KingdomProtectionMode mode, WarCause cause, bool declarerIsPlayers, bool targetIsPlayers) {
            // OfflineOnly and Off never block here; only Always does.
            if (mode != KingdomProtectionMode.Always) return false;
            if (cause != WarCause.AiProposal && cause != WarCause.KingdomDecision) return false;
            return targetIsPlayers && !declarerIsPlayers;
        }
    }

    public static class PlayerKingdoms {
        // Every kingdom a player uses; bots stay out of it.
        public static HashSet<T> Build<T>(IEnumerable<(T kingdom, bool isBot)> players) where T : class {
            var kingdoms = new HashSet<T>();
            foreach ((T kingdom, bool isBot) in players) {
                // Unlike OfflineHeroes, a kingdom also listed for a bot is kept, as long as any
                // human entry names it.
                if (kingdom == null || isBot) continue;
                kingdoms.Add(kingdom);
            }
            return kingdoms;
        }
    }
}
