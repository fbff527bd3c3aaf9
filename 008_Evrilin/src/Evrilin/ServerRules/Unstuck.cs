/*
 * Decides whether a player may use unstuck. UnstuckFacts describes the player's situation, and
 * UnstuckRule.Decide checks the mode, then the facts in a fixed order, then a five-minute
 * cooldown. The cooldown is read from the last use that UnstuckCooldowns stores per controller id,
 * so the caller must record Used after an allowed use for the cooldown to take effect. MinutesLeft
 * and Message turn a block into text for the player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evrilin.ServerRules {
    /// <summary>
    /// An immutable snapshot of the player's state, passed into Decide.
    /// </summary>
    public readonly struct UnstuckFacts {
        public UnstuckFacts(bool prisoner, bool inFight, bool inSiege, bool armyInFight, bool enemiesNear) {
            Prisoner = prisoner;
            InFight = inFight;
            InSiege = inSiege;
            ArmyInFight = armyInFight;
            EnemiesNear = enemiesNear;
        }
        public bool Prisoner { get; }
        public bool InFight { get; }
        public bool InSiege { get; }
        public bool ArmyInFight { get; }
        public bool EnemiesNear { get; }
    }

    public static class UnstuckRule {
        public static readonly TimeSpan Cooldown = TimeSpan.FromMinutes(5);
        public const float EnemyRadius = 10f;

        public static UnstuckBlock Decide(UnstuckMode mode, UnstuckFacts facts, DateTime? lastUsed, DateTime now) {
            // Allowed skips every check, including the cooldown. HostOnly blocks every caller,
            // since Decide has no way to tell who the host is.
            if (mode == UnstuckMode.Allowed) return UnstuckBlock.None;
            if (mode == UnstuckMode.HostOnly) return UnstuckBlock.HostOnly;
            // The order of these checks decides which message appears when several facts are true;
            // being a prisoner is reported first.
            if (facts.Prisoner) return UnstuckBlock.Prisoner;
            if (facts.InFight) return UnstuckBlock.InFight;
            if (facts.InSiege) return UnstuckBlock.InSiege;
            if (facts.ArmyInFight) return UnstuckBlock.ArmyInFight;
            if (facts.EnemiesNear) return UnstuckBlock.EnemiesNear;
            // If the last use lies after now, for example because the clock moved back, the
            // cooldown does not block. Used at 12:00: a request at 12:03 is blocked by the
            // cooldown, while one at 12:05 is allowed.
            if (lastUsed.HasValue && now - lastUsed.Value < Cooldown && now >= lastUsed.Value) return UnstuckBlock.Cooldown;
            return UnstuckBlock.None;
        }

        public static int MinutesLeft(DateTime lastUsed, DateTime now) {
            TimeSpan left = Cooldown - (now - lastUsed);
            // Rounds up and never returns less than 1. Used 3m20s ago leaves 1m40s, which shows as
            // 2; a negative remainder shows as 1.
            return Math.Max(1, (int)Math.Ceiling(left.TotalMinutes));
        }

        public static string Message(UnstuckBlock block, int minutesLeft = 0) {
            switch (block) {
                case UnstuckBlock.HostOnly: return "Unstuck is only for the host on this server. Ask the host if you are stuck.";
                case UnstuckBlock.Prisoner: return "You can't use unstuck while you are a prisoner.";
                case UnstuckBlock.InFight: return "You can't use unstuck while in a fight.";
                case UnstuckBlock.InSiege: return "You can't use unstuck during a siege.";
                case UnstuckBlock.ArmyInFight: return "You can't use unstuck while your army is in a fight.";
                case UnstuckBlock.EnemiesNear: return "You can't use unstuck with enemies nearby.";
                case UnstuckBlock.Cooldown: return "You can use unstuck again in " + minutesLeft.ToString(CultureInfo.InvariantCulture) + (minutesLeft == 1 ? " minute." : " minutes.");
                // None and any other value give an empty string.
                default: return "";
            }
        }
    }

    // A player's last use of unstuck, by the controller id they travel under.
    // Survives a reconnect; lives only as long as this process.
    public sealed class UnstuckCooldowns {
        private readonly Dictionary<string, DateTime> _used = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        private readonly object _gate = new object();

        public DateTime? LastUsed(string controllerId) {
            lock (_gate) {
                DateTime value;
                // A null id shares the slot of "".
                return _used.TryGetValue(controllerId ?? "", out value) ? (DateTime?)value : null;
            }
        }

        public void Used(string controllerId, DateTime now) {
            lock (_gate) {
                // Once more than 1000 players are stored, every entry is dropped, which resets
                // every cooldown at once.
                if (_used.Count > 1000) _used.Clear();
                _used[controllerId ?? ""] = now;
            }
        }
    }
}
