using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;
using Evrilin.ServerRules;

namespace LorbeLia
{
    // Server rules that guard decisions the game makes, with their own Harmony patches.
    //
    // Today: limits on coop.unstuck, and an offline XP freeze, so a player who is offline does
    // not gain skill XP. The PvP rules and the player kingdom protection are patched and ticked
    // from here too.
    //
    // The settings file is re-read within seconds of an edit, so the knobs take effect without
    // a restart.
    internal static class ServerRules
    {
        private static readonly object Gate = new object();
        private static ServerRulesSettings _settings = ServerRulesSettings.Defaults;
        private static PvpRulesSettings _pvp = PvpRulesSettings.Off;
        private static DateTime _fileTime = DateTime.MinValue;
        /// <summary>
        /// int.MinValue marks "never checked", so the first call always looks at the file.
        /// </summary>
        private static int _checkedAt = int.MinValue;

        private static readonly UnstuckCooldowns Cooldowns = new UnstuckCooldowns();
        internal static readonly LogThrottle RefusalLog = new LogThrottle(TimeSpan.FromMinutes(1));
        private static bool _readOnce;

        private static Harmony _harmony;
        private static bool _gamePatched;
        private static bool _coopPatched;

        /// <summary>
        /// Never changed after it is published, only replaced whole, so readers on other threads
        /// see either the old set or the new one. Readers copy the reference to a local first.
        /// </summary>
        private static volatile HashSet<Hero> _offline = new HashSet<Hero>();
        /// <summary>
        /// Starts high so the first Tick refreshes at once, not two seconds later.
        /// </summary>
        private static float _sinceRefresh = float.MaxValue;
        /// <summary>
        /// Counts skipped gains until the next refresh logs them. It is reset only once it has been
        /// logged.
        /// </summary>
        private static int _skippedXp;

        public static string SettingsPath => ClanCap.SettingsPath;

        /// <summary>
        /// Look at the file again no sooner than this, so a tick that asks for the rules does not
        /// touch the disk every time. An edit still takes effect within seconds.
        /// </summary>
        private const int CheckMilliseconds = 5000;

        /// <summary>
        /// The parsed rules. Works without a campaign, so the console's "status" and a server
        /// start can both ask. Cached: a call within <see cref="CheckMilliseconds"/> of the last
        /// check, or one that finds the file unchanged, returns the cached copy.
        /// </summary>
        public static ServerRulesSettings Settings
        {
            get
            {
                lock (Gate)
                {
                    int now = Environment.TickCount;
                    // TickCount wraps after about 24.8 days. The int subtraction wraps with it, so
                    // the elapsed time stays right across the wrap.
                    if (_checkedAt != int.MinValue && now - _checkedAt < CheckMilliseconds) return _settings;
                    _checkedAt = now;
                    // True only when an earlier call has already read. The startup read therefore
                    // logs nothing, and only later edits are announced.
                    bool first = _readOnce;
                    _readOnce = true;

                    try
                    {
                        string path = SettingsPath;
                        // A missing file gives MinValue, the same value _fileTime starts with.
                        // With no file, the defaults stand and nothing is parsed again.
                        DateTime time = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                        if (time == _fileTime) return _settings;
                        _fileTime = time;

                        string text = time == DateTime.MinValue ? null : File.ReadAllText(path);
                        ServerRulesSettings parsed = text == null
                            ? ServerRulesSettings.Defaults
                            : ServerRulesSettings.Parse(text);
                        PvpRulesSettings pvp = PvpRulesSettings.Parse(text);

                        // Only for an edit, not the first read.
                        if (first && parsed.Describe() != _settings.Describe())
                            CoopBridge.Log("Server rules: " + parsed.Describe() + ".");
                        if (first && pvp.Describe() != _pvp.Describe())
                            CoopBridge.Log("PvP rules: " + pvp.Describe() + ".");

                        _settings = parsed;
                        _pvp = pvp;
                    }
                    catch (IOException) { _fileTime = DateTime.MinValue; }
                    catch (UnauthorizedAccessException) { _fileTime = DateTime.MinValue; }
                    return _settings;
                }
            }
        }

        public static PvpRulesSettings Pvp
        {
            // Reading Settings first lets the PvP rules refresh on the same schedule.
            get { _ = Settings; lock (Gate) return _pvp; }
        }

        /// <summary>
        /// Called once at startup. Never throws: a patch that failed is logged and that behaviour
        /// is off, rather than the world not starting.
        /// </summary>
        public static void PatchGame()
        {
            // Set before the attempt, so a second call does nothing, even after a failure.
            if (_gamePatched) return;
            _gamePatched = true;

            try
            {
                // PatchCoop returns early while this is null, so PatchGame has to run first.
                if (_harmony == null) _harmony = new Harmony("evrilin.servertools");

                MethodInfo target = AccessTools.Method(typeof(HeroDeveloper), "AddSkillXp");
                // First, so this prefix runs ahead of other prefixes on AddSkillXp and can stop
                // the gain before they see it.
                _harmony.Patch(target,
                    prefix: new HarmonyMethod(typeof(ServerRules), nameof(XpPrefix)) { priority = Priority.First });
            }
            catch (Exception ex)
            {
                CoopBridge.Log("Offline XP freeze could not patch the game: " + ex.GetType().Name + ": " + ex.Message);
            }

            // The player kingdom protection, patched with the same Harmony instance.
            try
            {
                if (_harmony != null) KingdomProtection.Patch(_harmony);
            }
            catch (Exception ex)
            {
                CoopBridge.Log("Player kingdom protection could not patch the game, so AI wars go ahead: "
                    + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Called once Coop has loaded. Does nothing when Coop's unstuck handler is not there.
        /// </summary>
        public static void PatchCoop()
        {
            if (_coopPatched || _harmony == null) return;
            // _coopPatched is set only once the type exists, so a call made before Coop loads can
            // be repeated later.
            if (AccessTools.TypeByName("GameInterface.Services.MobileParties.Handlers.PlayerUnstuckHandler") == null)
                return;
            _coopPatched = true;

            try
            {
                MethodInfo target = AccessTools.Method(
                    "GameInterface.Services.MobileParties.Handlers.PlayerUnstuckHandler:ApplyServerUnstuck");

                // A missing hook means coop.unstuck is not limited. Log it, and say when it did
                // resolve, so a build where it did not apply is visible at once.
                string problem = UnstuckHookProblem(target);
                if (problem != null)
                {
                    CoopBridge.Log("Server rules: the coop.unstuck hook did not resolve (" + problem
                        + "), so players' coop.unstuck is not limited.");
                }
                else
                {
                    // The prefix and postfix share __state. That is how the postfix knows the jump
                    // went ahead.
                    _harmony.Patch(target,
                        prefix: new HarmonyMethod(typeof(ServerRules), nameof(UnstuckPrefix)),
                        postfix: new HarmonyMethod(typeof(ServerRules), nameof(UnstuckPostfix)));
                    CoopBridge.Log("Server rules: the coop.unstuck hook resolved (PlayerUnstuckHandler.ApplyServerUnstuck(Player)).");
                }
                CoopBridge.Log("Server rules: " + Settings.Describe() + ".");
            }
            catch (Exception ex)
            {
                CoopBridge.Log("Server rules could not patch Coop: " + ex.GetType().Name + ": " + ex.Message);
            }

            // PvP rules stand or fall on their own, so a failure there leaves the rest in place.
            try { PvpRules.Patch(_harmony); }
            catch (Exception ex)
            {
                CoopBridge.Log("PvP rules could not patch Coop, so they are off: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>What is wrong with the coop.unstuck target, or null when it is the hook.</summary>
        private static string UnstuckHookProblem(MethodInfo target)
        {
            if (target == null) return "ApplyServerUnstuck was not found";
            if (target.IsStatic) return "ApplyServerUnstuck is static";
            var ps = target.GetParameters();
            // Compared by name, because Player is reached only through reflection.
            if (ps.Length != 1 || ps[0].ParameterType.Name != "Player")
                return "ApplyServerUnstuck takes (" + string.Join(", ", System.Linq.Enumerable.Select(ps, (ParameterInfo p) => p.ParameterType.Name)) + "), not (Player)";
            Type player = ps[0].ParameterType;
            // The members UnstuckPrefix reads from the player. They are checked here so a rename
            // is logged once at patch time.
            foreach (string field in new[] { "ControllerId", "HeroId", "MobilePartyId" })
                if (AccessTools.Field(player, field) == null && AccessTools.Property(player, field) == null)
                    return "Player has no " + field;
            foreach (string field in new[] { "objectManager", "playerManager", "network" })
                if (AccessTools.Field(target.DeclaringType, field) == null)
                    return "PlayerUnstuckHandler has no field " + field;
            return null;
        }

        /// <summary>
        /// Before ApplyServerUnstuck: decides whether this player's coop.unstuck goes ahead.
        ///
        /// Can only say no before the original runs, so a refusal leaves the player where they
        /// are and there is nothing to undo. Never throws: any trouble here lets the unstuck go
        /// ahead.
        /// </summary>
        private static bool UnstuckPrefix(object __instance, object[] __args, out string __state)
        {
            // Assigned before the try so every path, including the catch, leaves it set. Null
            // means there is no cooldown to record.
            __state = null;
            try
            {
                UnstuckMode mode = Settings.Unstuck;
                if (mode == UnstuckMode.Allowed) return true;

                object player = __args.Length > 0 ? __args[0] : null;
                if (player == null) return true;

                string controllerId = CoopBridge.Field(player, "ControllerId") as string ?? "";
                Hero hero = CoopBridge.CoopObject<Hero>(__instance, CoopBridge.Field(player, "HeroId") as string ?? "");
                MobileParty party = CoopBridge.CoopObject<MobileParty>(__instance, CoopBridge.Field(player, "MobilePartyId") as string ?? "");
                // Falls back to the hero's party when the Coop party id does not resolve.
                if (party == null && hero != null) party = hero.PartyBelongedTo;

                DateTime now = DateTime.UtcNow;
                DateTime? used = Cooldowns.LastUsed(controllerId);
                // Map facts are gathered only for NotInFights. Other modes are decided on the
                // cooldown alone.
                UnstuckBlock block = UnstuckRule.Decide(mode, mode == UnstuckMode.NotInFights ? Facts(hero, party) : default, used, now);
                // Harmony runs the postfix even when the prefix skips the original. Only this path
                // sets __state, so a refusal never starts a cooldown.
                if (block == UnstuckBlock.None) { __state = controllerId; return true; }

                string text = UnstuckRule.Message(block, used.HasValue ? UnstuckRule.MinutesLeft(used.Value, now) : 0);
                // The log is limited to once a minute per controller, but the player is told on
                // every refusal.
                if (RefusalLog.Allow(controllerId, now))
                    CoopBridge.Log("Refused coop.unstuck for " + hero?.Name + ": " + text);
                CoopBridge.TellController(__instance, controllerId, text);
                // False skips ApplyServerUnstuck, so the party stays where it is.
                return false;
            }
            catch (Exception ex)
            {
                CoopBridge.Log("Server rules: the unstuck check failed, so it was allowed: " + ex.GetType().Name + ": " + ex.Message);
                return true;
            }
        }

        private static void UnstuckPostfix(string __state)
        {
            // Only owed when the jump was allowed, which is exactly when __state was set.
            try { if (__state != null) Cooldowns.Used(__state, DateTime.UtcNow); }
            catch (Exception) { }
        }

        private static UnstuckFacts Facts(Hero hero, MobileParty party)
        {
            // A party in an army counts as fighting when its leader's party is in a battle or a
            // siege.
            MobileParty army = party?.Army?.LeaderParty;
            return new UnstuckFacts(
                prisoner: hero?.IsPrisoner ?? false,
                inFight: party?.MapEvent != null,
                inSiege: !(party == null || (party.SiegeEvent == null && party.BesiegedSettlement == null && !(party.CurrentSettlement?.IsUnderSiege ?? false))),
                armyInFight: army != null && (army.MapEvent != null || army.SiegeEvent != null || army.BesiegedSettlement != null),
                enemiesNear: party != null && EnemiesNear(party));
        }

        /// <summary>
        /// True when a healthy party at war with this one is within range. Out on the map only,
        /// so a party in a settlement never counts.
        /// </summary>
        private static bool EnemiesNear(MobileParty party)
        {
            IFaction mine = party.MapFaction;
            if (mine == null || party.CurrentSettlement != null) return false;
            Vec2 at = party.GetPosition2D;

            // ToList takes one snapshot first, so a party spawning partway through does not
            // break the enumeration.
            foreach (MobileParty other in MobileParty.All.ToList())
            {
                // Skips this party, inactive parties, parties in a settlement, and parties with no
                // healthy members.
                if (other == null || other == party || !other.IsActive || other.CurrentSettlement != null
                    || other.MemberRoster == null || other.MemberRoster.TotalHealthyCount <= 0) continue;
                IFaction theirs = other.MapFaction;
                if (theirs == null || !FactionManager.IsAtWarAgainstFaction(mine, theirs)) continue;
                // Inclusive: a party exactly 10 map units away counts.
                if (other.GetPosition2D.Distance(at) <= 10f) return true;
            }
            return false;
        }

        // ----- Offline XP -------------------------------------------------------------

        /// <summary>Do <paramref name="action"/> with the offline-XP freeze switched off for it.</summary>
        public static T Allow<T>(Func<T> action)
        {
            // A counter rather than a flag, so nested Allow calls keep the freeze off until the
            // outermost one returns.
            _allow++;
            try { return action(); }
            finally { _allow--; }
        }

        /// <summary>
        /// Per thread, so XP gained on other threads meanwhile is still frozen.
        /// </summary>
        [ThreadStatic] private static int _allow;

        /// <summary>
        /// Called every server frame. Cheap: a two second clock above it, and the refresh only
        /// runs on a server that is running a campaign and has the knob on.
        /// </summary>
        public static void Tick(float dt)
        {
            // These tick every frame, ahead of the two-second gate.
            KingdomProtection.Tick(dt, Registered);
            PvpRules.Tick(dt);

            _sinceRefresh += dt;
            if (_sinceRefresh < 2f) return;
            _sinceRefresh = 0f;

            try
            {
                // Settings is itself cached for five seconds, so this does not read the disk every
                // two.
                if (!_gamePatched || Campaign.Current == null || !Settings.FreezeOfflineXp)
                {
                    // Off, or not a campaign tick: nobody is offline. Empty the set so the
                    // free path is a single empty-collection check.
                    if (_offline.Count > 0) _offline = new HashSet<Hero>();
                    return;
                }

                // Built in full before it is published: on a failed read the last list is kept,
                // the failure is logged, and the next read waits a minute.
                HashSet<Hero> next = OfflineHeroes.Refresh(_offline, Registered, out Exception readFailure);
                if (readFailure != null)
                {
                    CoopBridge.Log("Offline XP freeze could not read the players, so the last list is kept: "
                        + readFailure.GetType().Name + ": " + readFailure.Message);
                    // -60 delays the next refresh to 62 seconds: 60 to climb back to zero, then
                    // the usual 2.
                    _sinceRefresh = -60f;
                    return;
                }
                // Gains skipped since the last refresh are reported against the size of the new
                // list.
                int skipped = Interlocked.Exchange(ref _skippedXp, 0);
                if (skipped > 0)
                {
                    CoopBridge.Log("Offline XP freeze: skipped " + skipped + " skill XP gain(s) for "
                        + next.Count + " offline player(s).");
                }
                _offline = next;
            }
            catch (Exception ex)
            {
                CoopBridge.Log("Offline XP freeze could not read the players, so the last list is kept: "
                    + ex.GetType().Name + ": " + ex.Message);
                _sinceRefresh = -60f;
            }
        }

        /// <summary>Every player the manager knows about, joined to their hero, in no particular order.</summary>
        private static List<(Hero, bool)> Registered()
        {
            // One pair per player: the hero, and whether the player is connected.
            var everyone = new List<(Hero, bool)>();
            object manager = CoopBridge.Resolve("GameInterface.Services.Players.IPlayerManager");
            object objects = CoopBridge.Resolve("GameInterface.Services.ObjectManager.IObjectManager");
            // Without Coop's services there is no player to freeze, so the list is empty.
            if (manager == null || objects == null) return everyone;
            Type mType = AccessTools.TypeByName("GameInterface.Services.Players.IPlayerManager");
            MethodInfo isConnected = mType?.GetMethod("IsConnected");
            var players = CoopBridge.Field(manager, "Players") as System.Collections.IEnumerable;
            if (players == null || isConnected == null) return everyone;

            foreach (object player in OfflineHeroes.Snapshot(players))
            {
                if (player == null) continue;
                Hero hero = CoopBridge.FromManager<Hero>(objects, CoopBridge.Field(player, "HeroId") as string);
                // Anything but a boolean true counts as not connected.
                everyone.Add((hero, isConnected.Invoke(manager, new[] { player }) is bool b && b));
            }
            return everyone;
        }

        private static bool XpPrefix(HeroDeveloper __instance)
        {
            try
            {
                // Inside Allow on this thread, XP always goes through.
                if (_allow > 0) return true;
                HashSet<Hero> offline = _offline;
                // The common case, with nobody offline, ends here without touching the hero.
                if (offline.Count == 0) return true;
                Hero hero = __instance?.Hero;
                if (hero == null || !offline.Contains(hero)) return true;
                Interlocked.Increment(ref _skippedXp);
                return false;
            }
            catch (Exception) { return true; }
        }
    }
}
