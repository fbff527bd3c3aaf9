/*
 * keeps the number of live clans in any kingdom under a limit read from a settings file, by
 * hooking the places a clan can join one. PatchGame hooks the campaign's kingdom-change actions
 * and the barter values used when a join is weighed. PatchCoop adds hooks on Coop's network
 * handlers and needs the Harmony instance that PatchGame creates. Every hook asks Inert first,
 * which goes through Settings and so checks the file at most every five seconds, then calls
 * Refusal; a reason blocks the join, while an exception inside a hook lets the game go on
 * unhooked. Command reports the counts and can test one clan against one kingdom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrilin.ServerRules;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.BarterSystem.Barterables;
using TaleWorlds.Core;

namespace LorbeLia
{
    /// <summary>
    /// stop more than a chosen number of clans sitting in one kingdom.
    /// re-read within five seconds of a change so a new limit takes hold without a restart.
    /// </summary>
    internal static class ClanCap
    {
        /// <summary>
        /// every read and write of the cached settings, file stamp, check time and LoggedScores
        /// happens under this lock.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// the settings in force; Off also stands for a missing file.
        /// </summary>
        private static ClanCapSettings _settings = ClanCapSettings.Off;
        /// <summary>
        /// write time of the file behind _settings; MinValue means no file or a failed read.
        /// </summary>
        private static DateTime _fileTime = DateTime.MinValue;
        /// <summary>
        /// int.MinValue marks "never checked", so the first look always goes to the disk.
        /// </summary>
        private static int _checkedAt = int.MinValue;
        /// <summary>
        /// created by PatchGame and reused by PatchCoop, which does nothing while this is null.
        /// </summary>
        private static Harmony _harmony;
        /// <summary>
        /// set before patching, so a patch that throws is logged once and never retried.
        /// </summary>
        private static bool _gamePatched;
        private static bool _coopPatched;

        public static string SettingsPath
        {
            get
            {
                return ClanCapSettings.PathIn(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    Environment.GetEnvironmentVariable("EVRILIN_SERVER_DATA_DIR"));
            }
        }

        public static ClanCapSettings Settings
        {
            get
            {
                lock (Gate)
                {
                    // a file check for every require would be a hundred of them in a tick, five seconds is slow enough that faster doesn't show.
                    int now = Environment.TickCount;
                    // TickCount wraps, but the subtraction is unchecked, so elapsed time stays
                    // right across the wrap; checked at 1000 and now 4000 gives 3000, under 5000,
                    // so the cached settings come back.
                    if (_checkedAt != int.MinValue && now - _checkedAt < 5000)
                    {
                        return _settings;
                    }
                    // stamped before the disk is touched, so even a failed read waits five seconds
                    // before the next try.
                    _checkedAt = now;
                    // the status line speaks once per switch on, not per look.
                    bool started = _readOnce;
                    _readOnce = true;

                    try
                    {
                        string path = SettingsPath;
                        // a missing file gets MinValue, the same as the starting stamp, so no file
                        // at start means the settings stay Off without parsing.
                        DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                        // an unchanged write time means the last parse still holds.
                        if (stamp == _fileTime)
                        {
                            return _settings;
                        }
                        _fileTime = stamp;
                        // a file deleted after a read changes the stamp to MinValue and turns the
                        // cap Off.
                        ClanCapSettings parsed = stamp == DateTime.MinValue ? ClanCapSettings.Off : ClanCapSettings.Parse(File.ReadAllText(path));
                        // the very first read is silent; later reads log only when the limit or
                        // the mercenary counting changed.
                        if (started && (parsed.MaxClans != _settings.MaxClans || parsed.CountMercenaries != _settings.CountMercenaries))
                        {
                            Log("Max clans per kingdom: " + parsed.Describe() + ".");
                        }
                        _settings = parsed;
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // the old settings stay in force, and clearing the stamp makes the next
                        // check re-read an existing file even though its write time is unchanged.
                        _fileTime = DateTime.MinValue;
                    }
                    return _settings;
                }
            }
        }
        /// <summary>
        /// false until Settings first reaches the disk, so that read logs nothing.
        /// </summary>
        private static bool _readOnce;

        public static void Log(string line)
        {
            CoopBridge.Log(line);
        }

        public static void PatchGame()
        {
            if (_gamePatched)
            {
                return;
            }
            // patches after one that throws are not applied.
            _gamePatched = true;
            try
            {
                if (_harmony == null)
                {
                    _harmony = new Harmony("evrilin.servertools");
                }
                // the prefixes can skip the original action, so a refused clan never changes
                // kingdom; the postfixes only rewrite barter values.
                _harmony.Patch(AccessTools.Method(typeof(ChangeKingdomAction), "ApplyInternal"), prefix: new HarmonyMethod(typeof(ClanCap), nameof(ApplyInternalPrefix)));
                _harmony.Patch(AccessTools.Method(typeof(ChangeKingdomAction), "ApplyByJoinToKingdomByDefection"), prefix: new HarmonyMethod(typeof(ClanCap), nameof(DefectionPrefix)));
                _harmony.Patch(AccessTools.Method(typeof(JoinKingdomAsClanBarterable), "GetUnitValueForFaction"), postfix: new HarmonyMethod(typeof(ClanCap), nameof(JoinValuePostfix)));
                _harmony.Patch(AccessTools.Method(typeof(MercenaryJoinKingdomBarterable), "GetUnitValueForFaction"), postfix: new HarmonyMethod(typeof(ClanCap), nameof(MercenaryValuePostfix)));
            }
            catch (Exception ex)
            {
                Log("Max clans per kingdom could not patch the game: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// a Harmony prefix: true lets the defection run, false skips it; a defecting clan is
        /// always tested as a vassal, and any exception lets the join through.
        /// </summary>
        private static bool DefectionPrefix(Clan clan, Kingdom newKingdom)
        {
            try
            {
                if (Inert)
                {
                    return true;
                }
                return RefuseAndLog(clan, newKingdom, false, "by defection") == null;
            }
            catch (Exception)
            {
                return true;
            }
        }
        private static bool ApplyInternalPrefix(Clan clan, Kingdom newKingdom, ChangeKingdomAction.ChangeKingdomActionDetail detail)
        {
            try
            {
                if (Inert)
                {
                    return true;
                }
                // only the three join details are checked; leaving and every other detail pass
                // untouched.
                if (detail != ChangeKingdomAction.ChangeKingdomActionDetail.JoinKingdom
                    && detail != ChangeKingdomAction.ChangeKingdomActionDetail.JoinKingdomByDefection
                    && detail != ChangeKingdomAction.ChangeKingdomActionDetail.JoinAsMercenary)
                {
                    return true;
                }
                // JoinKingdomByDefection is tested as a vassal here too.
                bool mercenary = detail == ChangeKingdomAction.ChangeKingdomActionDetail.JoinAsMercenary;
                return RefuseAndLog(clan, newKingdom, mercenary, mercenary ? "as a mercenary" : "as a vassal") == null;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// written over the barter value of a join the cap refuses, so weighing that join comes out
        /// strongly against it.
        /// </summary>
        private const int Hopeless = -1000000;
        /// <summary>
        /// clan|kingdom pairs already logged by LogScoreOnce.
        /// </summary>
        private static readonly HashSet<string> LoggedScores = new HashSet<string>();

        /// <summary>
        /// runs after the game computed the value and only overwrites it when the join is refused.
        /// </summary>
        private static void JoinValuePostfix(JoinKingdomAsClanBarterable __instance, ref int __result)
        {
            try
            {
                if (Inert)
                {
                    return;
                }
                Clan clan = __instance.OriginalOwner?.Clan;
                // a minor-faction clan other than the player's is tested as a mercenary joining,
                // the same choice Command makes.
                bool rebelling = clan != null && clan.IsMinorFaction && clan != Clan.PlayerClan;
                if (Refusal(clan, __instance.TargetKingdom, rebelling) != null)
                {
                    __result = Hopeless;
                    LogScoreOnce(clan, __instance.TargetKingdom);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// the mercenary barterable's target kingdom is read from its private _targetKingdom field.
        /// </summary>
        private static readonly AccessTools.FieldRef<MercenaryJoinKingdomBarterable, Kingdom> MercenaryTarget =
            AccessTools.FieldRefAccess<MercenaryJoinKingdomBarterable, Kingdom>("_targetKingdom");

        private static void MercenaryValuePostfix(MercenaryJoinKingdomBarterable __instance, ref int __result)
        {
            try
            {
                if (Inert)
                {
                    return;
                }
                Kingdom kingdom = MercenaryTarget?.Invoke(__instance);
                Clan clan = __instance.OriginalOwner?.Clan;
                if (Refusal(clan, kingdom, true) != null)
                {
                    __result = Hopeless;
                    LogScoreOnce(clan, kingdom);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// barter values are computed again and again, so each clan and kingdom pair is logged
        /// once.
        /// </summary>
        private static void LogScoreOnce(Clan clan, Kingdom kingdom)
        {
            lock (Gate)
            {
                // past 500 entries the set is emptied, which bounds it but lets a pair be logged
                // again later.
                if (LoggedScores.Count > 500)
                {
                    LoggedScores.Clear();
                }
                if (!LoggedScores.Add(clan?.StringId + "|" + kingdom?.StringId))
                {
                    return;
                }
            }
            // logged outside the lock; the reason is recomputed with the vassal rule.
            Log("Blocked " + clan?.Name + " (" + clan?.StringId + ") from choosing to join " + kingdom?.Name + " (" + kingdom?.StringId + "): " + Refusal(clan, kingdom, false));
        }

        /// <summary>
        /// prefix on Coop's vassal handler: clan and kingdom come from their ids through the
        /// handler's object manager; on refusal the player is told, __result becomes false and the
        /// original is skipped.
        /// </summary>
        private static bool VassalPrefix(object __instance, string clanId, string heroId, string kingdomId, ref bool __result)
        {
            try
            {
                if (Inert)
                {
                    return true;
                }
                Clan clan = CoopObject<Clan>(__instance, clanId);
                Kingdom kingdom = CoopObject<Kingdom>(__instance, kingdomId);
                string refusal = RefuseAndLog(clan, kingdom, false, "as a vassal");
                if (refusal == null)
                {
                    return true;
                }
                // the message reaches someone only when a connected player controls that hero;
                // otherwise only the log shows the refusal.
                Tell(__instance, heroId, refusal);
                __result = false;
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// same as VassalPrefix for mercenary service, with no result to set.
        /// </summary>
        private static bool MercenaryPrefix(object __instance, string clanId, string heroId, string kingdomId)
        {
            try
            {
                if (Inert)
                {
                    return true;
                }
                string refusal = RefuseAndLog(CoopObject<Clan>(__instance, clanId), CoopObject<Kingdom>(__instance, kingdomId), true, "as a mercenary");
                if (refusal == null)
                {
                    return true;
                }
                Tell(__instance, heroId, refusal);
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private static bool PartyVassalPrefix(object __instance, object[] __args, ref bool __result)
        {
            return PartyJoin(__instance, __args, false, ref __result);
        }
        private static bool PartyMercenaryPrefix(object __instance, object[] __args, ref bool __result)
        {
            return PartyJoin(__instance, __args, true, ref __result);
        }

        /// <summary>
        /// the first argument is a message whose InitiatorPartyId and TargetKingdom members are
        /// read by name. The clan is the party leader's clan, else the party's ActualClan; without
        /// a party id the clan stays null and Refusal allows the join. A refusal sets result false
        /// and skips the original without telling anyone.
        /// </summary>
        private static bool PartyJoin(object handler, object[] args, bool mercenary, ref bool result)
        {
            try
            {
                if (Inert)
                {
                    return true;
                }
                object argument = args.Length == 0 ? null : args[0];
                if (argument == null)
                {
                    return true;
                }
                Clan clan = null;
                if (Field(argument, "InitiatorPartyId") is string partyId)
                {
                    TaleWorlds.CampaignSystem.Party.PartyBase party = CoopObject<TaleWorlds.CampaignSystem.Party.PartyBase>(handler, partyId);
                    clan = party?.LeaderHero?.Clan ?? party?.MobileParty?.ActualClan;
                }
                string refusal = RefuseAndLog(clan, Field(argument, "TargetKingdom") as Kingdom, mercenary, mercenary ? "as a mercenary" : "as a vassal");
                if (refusal == null)
                {
                    return true;
                }
                result = false;
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// postfix on Coop's barter authorisation: acts only when the original said yes, peer is
        /// null and a kingdom is named, then turns the answer to no and puts the refusal in reason.
        /// </summary>
        private static void LordBarterPostfix(object peer, TaleWorlds.CampaignSystem.Hero targetHero, Kingdom targetKingdom, ref bool __result, ref string reason)
        {
            try
            {
                if (Inert)
                {
                    return;
                }
                if (!__result || peer != null || targetKingdom == null)
                {
                    return;
                }
                string refusal = RefuseAndLog(targetHero?.Clan, targetKingdom, false, "through a lord barter");
                if (refusal == null)
                {
                    return;
                }
                __result = false;
                reason = refusal;
            }
            catch (Exception)
            {
            }
        }

        private static object Field(object target, string name)
        {
            return CoopBridge.Field(target, name);
        }

        private static T CoopObject<T>(object handler, string id) where T : class
        {
            return CoopBridge.CoopObject<T>(handler, id);
        }
        private static void Tell(object handler, string heroId, string text)
        {
            CoopBridge.TellHero(handler, heroId, text);
        }

        /// <summary>
        /// every call goes through Settings, so the hooks pick up a changed file within five
        /// seconds.
        /// </summary>
        public static bool Inert
        {
            get { return !Settings.Enabled; }
        }

        /// <summary>how many clans a kingdom holds, eliminated ones are not sitting in it.</summary>
        public static int Count(Kingdom kingdom, ClanCapSettings settings)
        {
            // null and eliminated clans are skipped, and settings.Counts decides by mercenary
            // status whether each other clan counts; 4 vassals, 3 mercenaries and 1 eliminated
            // clan give 4 when Counts(true) is false, 7 when it is true.
            return kingdom.Clans.Count(c => c != null && !c.IsEliminated && settings.Counts(c.IsUnderMercenaryService));
        }

        /// <summary>
        /// null where the place isn't full or the switch is off, else why the clan was refused.
        /// a switch inside a kingdom isn't more: that keeps the count.
        /// </summary>
        public static string Refusal(Clan clan, Kingdom kingdom, bool asMercenary)
        {
            ClanCapSettings settings = Settings;
            if (!settings.Enabled || clan == null || kingdom == null)
            {
                return null;
            }
            // staying is true only for a clan already in this kingdom that is itself in the count.
            bool staying = clan.Kingdom == kingdom && settings.Counts(clan.IsUnderMercenaryService);
            int have = Count(kingdom, settings);
            // settings.Counts(asMercenary) tells Refuses whether the joining clan would add to the
            // count.
            if (!settings.Refuses(have, settings.Counts(asMercenary), staying))
            {
                return null;
            }
            return kingdom.Name + " already has " + Text.I(have) + " clans, the most this server allows (" + Text.I(settings.MaxClans) + ").";
        }

        /// <summary>
        /// used by every hook that blocks; how names the route in the log line.
        /// </summary>
        private static string RefuseAndLog(Clan clan, Kingdom kingdom, bool asMercenary, string how)
        {
            string refusal = Refusal(clan, kingdom, asMercenary);
            if (refusal != null)
            {
                Log("Blocked " + clan?.Name + " (" + clan?.StringId + ") joining " + kingdom?.Name + " (" + kingdom?.StringId + ") " + how + ": " + refusal);
            }
            return refusal;
        }

        public static void PatchCoop()
        {
            // PatchGame must have run first; when Coop's vassal handler type is absent nothing is
            // marked, so a later call can still patch.
            if (_coopPatched || _harmony == null)
            {
                return;
            }
            if (AccessTools.TypeByName("GameInterface.Services.Clans.Handlers.VassalServiceHandler") == null)
            {
                return;
            }
            _coopPatched = true;
            try
            {
                var patched = new List<string>();
                // a method that can't be found is logged and skipped, so the others still get
                // patched. When a postfix is given the prefix name is ignored, which is why the
                // barter line passes an empty one.
                void Touch(string type, string method, string prefix, string postfix = null)
                {
                    var original = AccessTools.Method(type + ":" + method);
                    if (original == null)
                    {
                        Log("Max clans per kingdom: " + type + "." + method + " was not found, so that join is only guarded by the last check.");
                        return;
                    }
                    _harmony.Patch(original, prefix: postfix == null ? new HarmonyMethod(typeof(ClanCap), prefix) : null, postfix: postfix == null ? null : new HarmonyMethod(typeof(ClanCap), postfix));
                    // the short name drops the namespace: VassalServiceHandler with ApplyVassalage
                    // becomes "VassalServiceHandler.ApplyVassalage".
                    patched.Add(type[(type.LastIndexOf('.') + 1)..] + "." + method);
                }
                Touch("GameInterface.Services.Clans.Handlers.VassalServiceHandler", "ApplyVassalage", nameof(VassalPrefix));
                Touch("GameInterface.Services.Clans.Handlers.MercenaryServiceHandler", "ApplyMercenaryService", nameof(MercenaryPrefix));
                Touch("GameInterface.Services.MapEvents.PlayerPartyInteractions.PlayerPartyInteractionOutcomeHandler", "ApplyVassalage", nameof(PartyVassalPrefix));
                Touch("GameInterface.Services.MapEvents.PlayerPartyInteractions.PlayerPartyInteractionOutcomeHandler", "ApplyMercenaryJoin", nameof(PartyMercenaryPrefix));
                Touch("GameInterface.Services.Barters.Handlers.LordBarterHandler", "CanAuthorizeKind", "", nameof(LordBarterPostfix));

                // announces the settings in force and the hooks placed.
                Log("Max clans per kingdom: " + Settings.Describe() + ". Watching " + string.Join(", ", patched) + ".");
            }
            catch (Exception ex)
            {
                Log("Max clans per kingdom could not patch Coop: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// every answer is a block of text lines; without a running campaign only an error line
        /// comes back.
        /// </summary>
        public static string Command(System.Collections.Generic.List<string> args)
        {
            if (TaleWorlds.CampaignSystem.Campaign.Current == null)
            {
                return "EVRILIN_ERROR no campaign is running.";
            }
            ClanCapSettings settings = Settings;
            var lines = new System.Collections.Generic.List<string>
            {
                Text.Line("CLANCAP", Text.I(settings.MaxClans), Text.B(settings.CountMercenaries), SettingsPath, Text.B(File.Exists(SettingsPath))),
            };
            foreach (Kingdom kingdom in Text.NotNull(TaleWorlds.CampaignSystem.Campaign.Current.Kingdoms))
            {
                if (!kingdom.IsEliminated)
                {
                    int have = Count(kingdom, settings);
                    int mercenaries = kingdom.Clans.Count(c => c != null && !c.IsEliminated && c.IsUnderMercenaryService);
                    // a KINGDOM row gives id, cleaned name, counted clans, all live clans, live
                    // mercenaries and whether it is full, which is false whenever the cap is off.
                    lines.Add(Text.Line("KINGDOM", kingdom.StringId, Text.Clean(((object)kingdom.Name)?.ToString()), Text.I(have), Text.I(kingdom.Clans.Count(c => c != null && !c.IsEliminated)), Text.I(mercenaries), Text.B(settings.Enabled && have >= settings.MaxClans)));
                }
            }
            // a clan and a kingdom together say what would happen if that clan pledged to that kingdom, without doing it.
            if (args.Count >= 2)
            {
                Clan clan = Text.NotNull(Clan.All).FirstOrDefault(c => string.Equals(c.StringId, args[0], StringComparison.OrdinalIgnoreCase));
                Kingdom kingdom = Text.NotNull(TaleWorlds.CampaignSystem.Campaign.Current.Kingdoms).FirstOrDefault(k => string.Equals(k.StringId, args[1], StringComparison.OrdinalIgnoreCase));
                if (clan == null || kingdom == null)
                {
                    return "EVRILIN_ERROR clan '" + Text.Clean(args[0]) + "' or kingdom '" + Text.Clean(args[1]) + "' not found.";
                }
                // the barterable needs a clan leader; without one the two value columns stay
                // empty.
                JoinKingdomAsClanBarterable barterable = clan.Leader == null ? null : new JoinKingdomAsClanBarterable(clan.Leader, kingdom, false);
                string refusal = Refusal(clan, kingdom, clan.IsMinorFaction);
                // the values come through the patched GetUnitValueForFaction, so a refused join
                // shows Hopeless and may also be logged by LogScoreOnce.
                lines.Add(Text.Line("TRY", clan.StringId, kingdom.StringId, Text.Clean(refusal ?? "allowed"), barterable == null ? "" : Text.I(barterable.GetUnitValueForFaction(clan)), barterable == null ? "" : Text.I(barterable.GetUnitValueForFaction(kingdom))));
            }
            return Text.Lines(lines);
        }
    }
}
