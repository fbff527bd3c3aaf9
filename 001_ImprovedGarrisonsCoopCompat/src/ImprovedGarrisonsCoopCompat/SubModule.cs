/*
 * Installs Harmony patches on Improved Garrisons and CoopModPatch types found by name, and at game
 * start the party size hand-back, only when the process is a dedicated server. Hooks.TryApply runs
 * from three module callbacks; each hook is patched at most once, tracked by a flag, and one
 * summary is logged, either on the first call that finds all four hooks or on the last try with
 * whatever was found. The Execute prefix reads request fields through Coop, finds the sender's
 * clan, and lets a request through, refuses it with a reply, or rewrites a copy-to-all into a copy
 * to the clan's own garrisons. OwnerChanged takes over IG's handler and removes a town's settings
 * only when OwnerRules sees a real clan change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace ImprovedGarrisonsCoopCompat
{
    // Makes Improved Garrisons work on a co-op dedicated server: a town's settings are dropped
    // only when its owning clan really changes, garrison requests are checked against the clan
    // that owns the town, CoopModPatch's town settings are put back after IG loads its save data,
    // and IG's party size model builds on another mod's model again.
    public sealed class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // With lastTry false, a partial install is not reported, so a later call can still add
            // the hooks whose types were not found yet.
            Hooks.TryApply(lastTry: false);
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
            Hooks.TryApply(lastTry: false);
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // The last try reports whatever is installed by now, with one line for each hook still
            // missing.
            Hooks.TryApply(lastTry: true);
            // Improved Garrisons builds on the game's party size model, so hand its base
            // result back to another mod's model when one is loaded before it.
            if (Server.IsDedicated)
            {
                // Passing Log gives the hand-back's messages the same single-line, length-capped
                // output as the rest of this module.
                Evrilin.IgPartySize.PartySizeHandBack.TryInstall(Log);
            }

        }

        internal static void Log(string line)
        {
            // Control characters and line separators become spaces so a line cannot be split,
            // and the "@DS@" marker is broken up before it is written.
            var safe = System.Text.RegularExpressions.Regex.Replace(line ?? "", @"[\p{Cc}\p{Zl}\p{Zp}]", " ")
                .Replace("@DS@", "@DS ");
            // A 700-character message keeps only its first 500 characters.
            if (safe.Length > 500)
                safe = safe.Substring(0, 500);
            // A failing console write is swallowed, so logging can never throw out of a patch.
            try { Console.WriteLine("[IGCoopCompat] " + safe); }
            catch { }
        }
    }

    internal static class Server
    {
        /// <summary>
        /// Only a true result is kept; while it is false, every read of IsDedicated repeats the
        /// lookup.
        /// </summary>
        private static bool _known;

        // Whether this process is a dedicated server, by the game or by Coop's
        // ModInformation.IsServer. Once known it stays true.
        public static bool IsDedicated
        {
            get
            {
                // Once true, the reflection lookup is skipped for good.
                if (_known)
                    return true;
                try
                {
                    var coop = AccessTools.TypeByName("Common.ModInformation")
                        ?.GetProperty("IsServer", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                    // A missing type or property, or a value that is not a bool, counts as not a
                    // Coop server.
                    var coopServer = coop is bool && (bool)coop;
                    _known = GameNetwork.IsDedicatedServer || coopServer;
                }
                catch { }
                // If the lookup throws, _known keeps its previous value, so the answer is false
                // until a later read succeeds.
                return _known;
            }
        }
    }

    internal static class Hooks
    {
        /// <summary>
        /// Matches the four flags summed into installed below.
        /// </summary>
        public const int HookCount = 4;
        private const string HarmonyId = "evrilin.igcoopcompat";
        private const string GarrisonBehaviorType = "ImprovedGarrisons.SaveSystem.GarrisonBehavior";
        private const string BridgeType = "CoopModPatch.Adapters.ImprovedGarrisons.IGBridge";
        private const string SaveWriterType = "ImprovedGarrisons.SaveSystem.SaveWriter.SaveWriterManager";
        private const string SettingsStoreType = "CoopModPatch.Adapters.ImprovedGarrisons.IGSettingsStore";

        private static readonly HarmonyLib.Harmony Harmony = new HarmonyLib.Harmony("evrilin.igcoopcompat");

        /// <summary>
        /// Each flag turns true once its method is patched; the || below then skips Patch, so no
        /// method is patched twice across the three TryApply calls.
        /// </summary>
        private static bool _initialize;
        private static bool _ownerChanged;
        private static bool _execute;
        private static bool _reload;
        /// <summary>
        /// These flags let each of their messages appear at most once per process.
        /// </summary>
        private static bool _readyLogged;
        private static bool _notServerLogged;
        private static bool _restoreMissingLogged;
        private static bool _settingsUnreachableLogged;
        private static bool _unreachableLogged;
        private static bool _nullPeerLogged;
        private static bool _checkFailedLogged;

        // Request kinds that do not change a town, let through without the owner check.
        private static readonly HashSet<string> NoTownChange = new HashSet<string>(StringComparer.Ordinal)
        {
            "SyncTown",
            "TransferAbort",
        };

        // ConditionalWeakTable has no null key, so a null player is checked separately.
        private static readonly ConditionalWeakTable<object, object> LoggedPeers = new ConditionalWeakTable<object, object>();

        public static void TryApply(bool lastTry)
        {
            try
            {
                // A client and every single player game do not get any prefix installed.
                if (!Server.IsDedicated)
                {
                    // A client or single-player game says so only once, on the last try.
                    if (lastTry && !_notServerLogged)
                    {
                        _notServerLogged = true;
                        SubModule.Log("not a dedicated server; nothing patched.");
                    }
                    return;
                }

                var garrison = AccessTools.TypeByName(GarrisonBehaviorType);
                // InitializeSettlements takes no parameters, and onSettlementOwnerChanged takes
                // six; OwnerChanged always returns false on the server, so IG's own handler does
                // not run there.
                _initialize = _initialize || Patch(garrison, "InitializeSettlements", 0, "SkipOnServer");
                _ownerChanged = _ownerChanged || Patch(garrison, "onSettlementOwnerChanged", 6, "OwnerChanged");

                // The bridge's Execute runs each request a client sends; the prefix checks
                // that the requesting clan owns the town first.
                _execute = _execute || Patch(AccessTools.TypeByName(BridgeType), "Execute", 2, "OwnerCheck");

                // IG's save loader replaces the town settings CoopModPatch installed, so they
                // are put back after it has run.
                _reload = _reload || Patch(AccessTools.TypeByName(SaveWriterType), "LoadSaveFile", 1, null,
                    "ReapplyCoopModPatchSettings");

                var installed = (_initialize ? 1 : 0) + (_ownerChanged ? 1 : 0) + (_execute ? 1 : 0) + (_reload ? 1 : 0);
                // For example, 3 of 4 hooks with lastTry false returns silently; the game-start
                // call then logs the missing hook and "ready (3 of 4 hooks)".
                if (_readyLogged || (installed < HookCount && !lastTry))
                    return;
                _readyLogged = true;

                if (!_initialize)
                    SubModule.Log("Improved Garrisons GarrisonBehavior.InitializeSettlements not found; town settings may still be dropped on load.");
                if (!_ownerChanged)
                    SubModule.Log("Improved Garrisons GarrisonBehavior.onSettlementOwnerChanged not found; town settings may still be dropped when a town changes hands.");
                if (!_execute)
                    SubModule.Log("CoopModPatch IGBridge.Execute not found; the town owner check is off.");
                if (!_reload)
                    SubModule.Log("Improved Garrisons SaveWriterManager.LoadSaveFile not found; CoopModPatch's town settings are not put back after IG loads its save data.");
                SubModule.Log("ready (" + installed + " of " + HookCount + " hooks)");
            }
            catch (Exception e)
            {
                // A failure also counts as the summary, so no ready line follows it on a later
                // call.
                if (_readyLogged)
                    return;
                _readyLogged = true;
                SubModule.Log("could not start: " + e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Takes the first declared, non-abstract method with that name and parameter count;
        /// overloads with other counts are ignored, and an exception from Harmony reaches
        /// TryApply's catch with the flag still false.
        /// </summary>
        private static bool Patch(Type type, string name, int parameters, string prefix, string postfix = null)
        {
            if (type == null)
                return false;
            var method = type.GetDeclaredMethods().FirstOrDefault(method =>
                method.Name == name && !method.IsAbstract && method.GetParameters().Length == parameters);
            if (method == null)
                return false;
            Harmony.Patch(method,
                prefix: prefix == null ? null : new HarmonyMethod(typeof(Hooks), prefix),
                postfix: postfix == null ? null : new HarmonyMethod(typeof(Hooks), postfix));
            return true;
        }

        private static bool SkipOnServer()
        {
            // Returning false skips IG's InitializeSettlements on a dedicated server; elsewhere
            // the original runs.
            return !Server.IsDedicated;
        }

        // Puts CoopModPatch's town settings back after IG's save loader has replaced them.
        private static void ReapplyCoopModPatchSettings()
        {
            if (!Server.IsDedicated)
                return;
            try
            {
                var store = AccessTools.TypeByName(SettingsStoreType);
                // Looked up on every load, so a store loaded after the hooks were installed is
                // still found.
                var restore = store == null ? null : store.GetDeclaredMethods().FirstOrDefault(method =>
                    method.Name == "RestoreAll" && method.IsStatic && method.GetParameters().Length == 0);
                if (restore == null)
                {
                    // The load wiped the per-settlement settings and nothing puts them back.
                    if (!_restoreMissingLogged)
                    {
                        _restoreMissingLogged = true;
                        SubModule.Log("CoopModPatch IGSettingsStore.RestoreAll not found; IG's town settings were not put back after IG loaded its save data.");
                    }
                    return;
                }
                // An exception thrown by RestoreAll arrives wrapped by Invoke, which is why the
                // catch reports GetBaseException.
                restore.Invoke(null, null);
                SubModule.Log("re-applied CoopModPatch town settings after IG loaded its save data");
            }
            catch (Exception e)
            {
                SubModule.Log("could not re-apply CoopModPatch town settings: " + e.GetBaseException().Message);
            }
        }

        // Replaces IG's own handling of a town changing hands on the server: the town's settings
        // are dropped only when its owning clan really changed.
        private static bool OwnerChanged(object __instance, object[] __args)
        {
            // Off the server, IG's own handler runs unchanged.
            if (!Server.IsDedicated)
                return true;
            try
            {
                // The handler's arguments are read by position: the settlement first, the new
                // owner hero third, the old owner hero fourth.
                var settlement = __args != null && __args.Length >= 4 ? __args[0] as Settlement : null;
                // A village or castle-less settlement has no Town, so nothing is dropped and IG's
                // handler is still skipped.
                if (settlement?.Town == null)
                    return false;

                // If the new owner hero or its clan is missing, the settlement's current owner
                // clan stands in.
                var newClan = (__args[2] as Hero)?.Clan ?? settlement.OwnerClan;
                var oldClan = (__args[3] as Hero)?.Clan;
                // For example, the same clan on both sides, or no clan on either side, keeps the
                // settings; no clan to clan X drops them.
                if (!OwnerRules.DropsSettings(newClan, oldClan))
                    return false;

                // IG keys this dictionary by the town's display name, so the lookup below uses
                // Town.Name, not the StringId.
                var settings = Coop.Member(__instance, "SettlementSettingsData") as IDictionary;
                if (settings == null)
                {
                    SettingsUnreachable("Improved Garrisons SettlementSettingsData");
                    return false;
                }

                var town = settlement.Town.Name?.ToString();
                if (town != null && settings.Contains(town))
                {
                    settings.Remove(town);
                    SubModule.Log("cleared the Improved Garrisons settings of " + town + "; it went from clan "
                        + (oldClan?.StringId ?? "none") + " to clan " + (newClan?.StringId ?? "none") + ".");
                }
            }
            catch (Exception e)
            {
                SettingsUnreachable(e.GetBaseException().Message);
            }
            // Every path returns false, including after an error, so IG's own owner-change
            // handling never runs on the server.
            return false;
        }

        private static void SettingsUnreachable(string why)
        {
            if (_settingsUnreachableLogged)
                return;
            _settingsUnreachableLogged = true;
            SubModule.Log("could not reach the Improved Garrisons town settings (" + why + "); a town changing hands keeps its settings.");
        }

        // Lets a request through only when the requesting player's clan owns the town it is about,
        // and for a copy, every town it copies to.
        private static bool OwnerCheck(object[] __args)
        {
            try
            {
                // Execute's arguments are the request and the sending peer; anything missing lets
                // the request through unchecked.
                if (!Server.IsDedicated || __args == null || __args.Length < 2 || __args[0] == null)
                    return true;

                var request = __args[0];
                var kind = Coop.Member(request, "Kind") as string;
                // A null kind is not exempt and goes through the owner check.
                if (kind != null && NoTownChange.Contains(kind))
                    return true;

                var settlementId = Coop.Member(request, "SettlementId") as string;
                var settlement = string.IsNullOrEmpty(settlementId)
                    ? null
                    : MBObjectManager.Instance?.GetObject<Settlement>(settlementId);
                // An unknown id or a settlement without a Town is passed through unchecked.
                if (settlement?.Town == null)
                    return true;

                var peer = __args[1];
                // ClanOf has three outcomes here: NoClan refuses, Unreachable lets through, and
                // any other result carries the clan to compare.
                var lookup = Coop.ClanOf(peer, out Clan clan);
                if (lookup == ClanLookup.NoClan)
                {
                    UnknownPlayer(peer);
                    Coop.Reply(peer, "IG: the server could not find your clan, so this action was not run.");
                    return false;
                }
                if (lookup == ClanLookup.Unreachable)
                {
                    if (!_unreachableLogged)
                    {
                        _unreachableLogged = true;
                        SubModule.Log("could not reach Coop's player list; Improved Garrisons requests are let through without the owner check.");
                    }
                    return true;
                }

                var town = settlement.Name?.ToString() ?? settlementId;
                var owner = settlement.OwnerClan;
                // The comparison is by reference, so only the very clan object that owns the town
                // passes.
                if (!ReferenceEquals(owner, clan))
                    return Refuse(peer, kind, town, clan, owner?.StringId ?? "no clan",
                        "IG: only the clan that owns " + town + " can change its garrison.");

                if (kind == "CopySpecific")
                {
                    // StrArg holds semicolon-joined ids; for "town_A;;town_B" the empty part is
                    // dropped, and if town_B has another owner the refusal names town_B.
                    var foreignId = OwnerRules.FirstForeignTarget(
                        OwnerRules.SplitIds(Coop.Member(request, "StrArg") as string), TargetOwner, clan);
                    if (foreignId != null)
                    {
                        var foreign = MBObjectManager.Instance?.GetObject<Settlement>(foreignId);
                        var foreignName = foreign?.Name?.ToString() ?? foreignId;
                        return Refuse(peer, kind, foreignName, clan, foreign?.OwnerClan?.StringId ?? "no clan",
                            "IG: you can only copy settings to your own clan's garrisons, and " + foreignName + " is not one of them.");
                    }
                }
                else if (kind == "CopyAll")
                {
                    // A copy to all is never run as sent; it is refused or rewritten into a copy
                    // to specific garrisons.
                    return RewriteCopyAll(request, peer, settlement, town, clan);
                }
                return true;
            }
            catch (Exception e)
            {
                if (!_checkFailedLogged)
                {
                    _checkFailedLogged = true;
                    SubModule.Log("the town owner check failed, so requests are let through: " + e.GetBaseException().Message);
                }
                // A failing check lets the request through, so a broken lookup does not block
                // play; the failure is logged once.
                return true;
            }
        }

        private static ValueTuple<bool, object> TargetOwner(string id)
        {
            var settlement = MBObjectManager.Instance?.GetObject<Settlement>(id);
            // False for an unknown id or a non-town, so FirstForeignTarget skips it rather than
            // refusing.
            return settlement?.Town == null
                ? new ValueTuple<bool, object>(false, null)
                : new ValueTuple<bool, object>(true, settlement.OwnerClan);
        }

        private static bool Refuse(object peer, string kind, string town, Clan clan, string owner, string reply)
        {
            SubModule.Log("refused " + (kind ?? "a request") + " for " + town + " from clan " + clan.StringId
                + "; the town belongs to " + owner + ".");
            Coop.Reply(peer, reply);
            // False skips Execute, so the refused request does nothing on the server.
            return false;
        }

        // Turns a copy to all towns or castles into a copy to the requesting clan's own ones.
        private static bool RewriteCopyAll(object request, object peer, Settlement source, string town, Clan clan)
        {
            // StrArg "castles" selects castles; any other value, null included, selects towns.
            var mode = Coop.Member(request, "StrArg") as string;
            // For example, a clan owning town A as the source, town B and castle C, asking for
            // towns, gets the target list ["B"].
            var targets = OwnerRules.CopyAllTargets(
                Settlement.All
                    .Where(s => s.Town != null && (s.IsTown || s.IsCastle))
                    .Select(s => new ValueTuple<string, bool, object>(s.StringId, s.IsCastle, s.OwnerClan)),
                source.StringId, mode, clan);
            var kinds = mode == "castles" ? "castles" : "towns";
            // With no other garrison to copy to, the request is refused with a reply instead of
            // run empty.
            if (targets.Count == 0)
            {
                Coop.Reply(peer, "IG: your clan has no other " + kinds + " to copy the settings of " + town + " to.");
                return false;
            }
            try
            {
                // StrArg is set before Kind, so the request runs as CopySpecific only when both
                // writes succeed.
                if (Coop.SetMember(request, "StrArg", string.Join(";", targets))
                    && Coop.SetMember(request, "Kind", "CopySpecific"))
                    return true;
            }
            catch { }
            // A failed or throwing rewrite ends here and refuses the request.
            SubModule.Log("could not turn a copy to all " + kinds + " request into a copy to " + targets.Count + " " + kinds + "; refused it.");
            Coop.Reply(peer, "IG: copy to all is not available on this server. Use copy to specific garrisons instead.");
            return false;
        }

        private static void UnknownPlayer(object peer)
        {
            // A null peer cannot be a ConditionalWeakTable key, so its single log line is tracked
            // by a flag.
            if (peer == null)
            {
                if (_nullPeerLogged)
                    return;
                _nullPeerLogged = true;
            }
            else
            {
                // Each peer object is logged once; the table does not keep a disconnected peer
                // alive.
                if (LoggedPeers.TryGetValue(peer, out _))
                    return;
                LoggedPeers.Add(peer, new object());
            }
            SubModule.Log("refused an Improved Garrisons request from " + (peer?.ToString() ?? "an unknown sender")
                + "; it is not a known player with a clan.");
        }
    }
}
