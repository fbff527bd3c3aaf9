using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace CoopSaveRescue;

/// <summary>
/// Makes a server save load and keep running. Start the server once with it, then save.
///
/// A save can hold things the server cannot handle. Each is fixed as it is found:
///   * a menu left open in the save (MapState.OnLoadingFinished) and the crime rating menu
///   * the main party parked inside a fortification it is at war with
///   * a battle whose update keeps throwing, or that has a side with no healthy men
///   * parties still linked to a battle that has already ended
///   * heroes, births, deaths, names and war declarations that crash the server
/// </summary>
public sealed class SubModule : MBSubModuleBase
{
    public const string Tag = "[CoopSaveRescue] ";
    private const string HarmonyId = "evrilin.coopsaverescue";
    private const string CrimeMenu = "fortification_crime_rating";
    private const BindingFlags Any =
        BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Gate guards Fixes, Failures, Logged, ToClose, Closed and the once-only sets NoLeaderSeen,
    /// RosterSkipSeen and NameFixSeen.
    /// </summary>
    private static readonly object Gate = new();
    private static readonly List<string> Fixes = new();
    // How many times each battle's update has thrown so far.
    private static readonly Dictionary<MapEvent, int> Failures = new();
    // Battles that have thrown at least once, so the exception is printed once.
    private static readonly HashSet<MapEvent> Logged = new();
    // Battles queued to be closed from the server's own tick, off the event queue.
    private static readonly List<MapEvent> ToClose = new();
    // Battles already closed, so none is closed twice.
    private static readonly HashSet<MapEvent> Closed = new();
    // When the campaign was first seen loaded, for the delayed checks.
    private static DateTime _campaignSeen = DateTime.MinValue;
    // Battles that were seen empty once, waiting to be seen empty a second time.
    private static readonly HashSet<MapEvent> EmptyCandidates = new();
    // Parties that pointed to an already ended battle, waiting to be seen pointing again.
    private static readonly Dictionary<PartyBase, MapEvent> LinkCandidates = new();
    // What one run does. Full also closes a broken battle at its first failed update
    // and resets lords whose parties have no healthy men.
    private static RescueMode _mode = RescueMode.Auto;

    /// <summary>
    /// Auto and load differ only in the Hero.AfterLoad finalizer. Full adds closing a battle at its
    /// first failure and the lord party reset.
    /// </summary>
    private enum RescueMode { Auto, Load, Full }

    // Set when the main party should be moved out of its settlement on the next tick.
    private static volatile bool _leavePending;
    /// <summary>
    /// Nothing resets these once set, so each delayed step runs once per process, even if another
    /// save is loaded.
    /// </summary>
    private static bool _reported;
    private static bool _emptySeen;
    private static bool _emptyChecked;
    private static bool _partiesChecked;
    private static bool _linksSeen;
    private static bool _linksChecked;

    /// <summary>How to run this time: the variable, then ModeFile next to the module.</summary>
    public const string ModeVariable = "EVRILIN_SAVE_RESCUE";
    public const string ModeFile = "CoopSaveRescue.mode";

    /// <summary>MapEvent's internal finish flag, read by FinishCalled.</summary>
    private static readonly FieldInfo IsFinishCalled =
        typeof(MapEvent).GetField("_isFinishCalled", Any);

    // The hero whose death is being applied on this thread, so a troop roster change
    // belonging to it can be told apart from an ordinary removing one; see RosterIndexPrefix.
    [ThreadStatic] private static Hero? _dyingHero;

    // The hero data a save can be left without, which the server crashes on.
    private static readonly FieldInfo? HeroPerks =
        typeof(Hero).GetField("_heroPerks", Any);
    private static readonly FieldInfo? HeroDeveloper =
        typeof(Hero).GetField("_heroDeveloper", Any);

    /// <summary>
    /// These are keyed by reason text or hero id, so each case is reported once.
    /// </summary>
    private static readonly HashSet<string> NoLeaderSeen = new();
    private static readonly HashSet<string> RosterSkipSeen = new();
    private static readonly PropertyInfo? RosterOwner =
        typeof(TroopRoster).GetProperty("OwnerParty", Any);

    // This Coop build stops the server when a hero is named with no first name
    // (Coop #4104); such a name is filled in before Coop sends it.
    private const string NameDataType =
        "GameInterface.Services.Heroes.Data.HeroChangeNameData";
    private static readonly HashSet<string> NameFixSeen = new();
    private static readonly FieldInfo? BasicName =
        typeof(BasicCharacterObject).GetField("_basicName", Any);
    /// <summary>
    /// The setter is non-public, hence GetSetMethod(true). When it is null, the body repair is off.
    /// </summary>
    private static readonly MethodInfo? SetBodyRange =
        typeof(BasicCharacterObject).GetProperty("BodyPropertyRange", Any)?.GetSetMethod(true);
    // Harmony's first priority, so these prefixes run before other mods' ones.
    private const int FirstPriority = 800;
    private static bool _nameGuardDone;

    // The parents of the birth being run on this thread, for CreateHeroPrefix.
    [ThreadStatic] private static Hero[]? _birthParents;

    protected override void OnSubModuleLoad()
    {
        base.OnSubModuleLoad();

        // The mode is read first: whether Hero.AfterLoad gets a finalizer, and the failure limit,
        // both depend on it.
        _mode = ReadMode();

        object harmony;
        try
        {
            // Harmony is found by name at run time. When it is missing, nothing is patched,
            // _harmony stays null and the name guard never goes in.
            var harmonyType = Type.GetType("HarmonyLib.Harmony, 0Harmony", throwOnError: true)!;
            harmony = Activator.CreateInstance(harmonyType, HarmonyId)!;
            _harmony = harmony;
        }
        catch (Exception e)
        {
            Log("Harmony is not loaded, nothing patched: " + e.Message);
            return;
        }

        // A menu left open in the save is closed when it loads; the server would crash reopening it.
        Patch(harmony, typeof(MapState).GetMethod("OnLoadingFinished",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic),
              nameof(LoadingFinishedPrefix), null, "MapState.OnLoadingFinished");

        // The main party left inside a fortification it is at war with is moved out.
        Patch(harmony, typeof(PartyDiplomaticHandlerCampaignBehavior).GetMethod(
                  "CheckSettlementSuitabilityForParties",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic),
              nameof(CheckPrefix), null, "PartyDiplomaticHandlerCampaignBehavior.CheckSettlementSuitabilityForParties");

        // The crime rating menu is blocked on the server.
        Patch(harmony, typeof(GameMenu).GetMethod("SwitchToMenu",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                  null, new[] { typeof(string) }, null),
              nameof(MenuPrefix), null, "GameMenu.SwitchToMenu");
        Patch(harmony, typeof(GameMenu).GetMethod("ActivateGameMenu",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                  null, new[] { typeof(string) }, null),
              nameof(MenuPrefix), null, "GameMenu.ActivateGameMenu");
        Patch(harmony, typeof(GameMenu).GetMethod("RunOnInit",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic),
              nameof(RunOnInitPrefix), null, "GameMenu.RunOnInit");

        // A battle whose update keeps throwing is closed from the server's own tick.
        Patch(harmony, typeof(MapEvent).GetMethod("Update",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                  null, Type.EmptyTypes, null),
              null, nameof(UpdateFinalizer), "MapEvent.Update");

        // The hero data a save can be left without, which the server crashes on.
        Patch(harmony, typeof(Hero).GetMethod("AfterLoad",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic),
              nameof(HeroAfterLoadPrefix), _mode == RescueMode.Auto ? null : nameof(HeroAfterLoadFinalizer), "Hero.AfterLoad");

        // Weighing a war crashes when a faction has no leader; that relation is counted as neutral.
        Patch(harmony, typeof(DefaultDiplomacyModel).GetMethod("GetRelationScore",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                  null, new[] { typeof(IFaction), typeof(IFaction), typeof(IFaction) }, null),
              null, nameof(RelationScoreFinalizer), "DefaultDiplomacyModel.GetRelationScore");

        // A call to war that crashes after a war is declared is skipped; the war stays declared.
        Patch(harmony, typeof(AllianceCampaignBehavior).GetMethod("OnWarDeclared",
                  BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic),
              null, nameof(WarDeclaredFinalizer), "AllianceCampaignBehavior.OnWarDeclared");

        // The rest only on a dedicated server.
        if (GameNetwork.IsDedicatedServer)
        {
            // Killing a hero whose troop list does not hold him skips that list change,
            // so the death goes on.
            Patch(harmony, typeof(KillCharacterAction).GetMethod("MakeDead",
                      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                      null, new[] { typeof(Hero), typeof(bool) }, null),
                  nameof(MakeDeadPrefix), nameof(MakeDeadFinalizer), "KillCharacterAction.MakeDead");
            Patch(harmony, typeof(TroopRoster).GetMethod("AddToCountsAtIndex",
                      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                      null, new[] { typeof(int), typeof(int), typeof(int), typeof(int), typeof(bool) }, null),
                  nameof(RosterIndexPrefix), nameof(RosterIndexFinalizer), "TroopRoster.AddToCountsAtIndex");

            // A birth from a parent with a broken character gets the parent repaired first,
            // or another lord template for the child.
            Patch(harmony, typeof(HeroCreator).GetMethod("DeliverOffSpring",
                      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                      null, new[] { typeof(Hero), typeof(Hero), typeof(bool) }, null),
                  nameof(DeliverOffSpringPrefix), nameof(DeliverOffSpringFinalizer), "HeroCreator.DeliverOffSpring");
            Patch(harmony, typeof(HeroCreator).GetMethod("CreateHero",
                      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                      null, new[] { typeof(CharacterObject), typeof(bool), typeof(CampaignTime), typeof(CampaignTime) }, null),
                  nameof(CreateHeroPrefix), null, "HeroCreator.CreateHero");

            // The captivity update is kept from running on the server.
            Patch(harmony, typeof(PlayerCaptivity).GetMethod("Update",
                      BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                      null, new[] { typeof(float) }, null),
                  nameof(CaptivityUpdatePrefix), null, "PlayerCaptivity.Update", priority: FirstPriority);
        }

        var full = _mode == RescueMode.Full;
        // 14 counts every patch above on a dedicated server; elsewhere at most 9 can go in.
        // Hero.SetName is patched later and is not in this count.
        Log($"Ready in {_mode.ToString().ToLowerInvariant()} mode ({_patches} of 14 checks active, plus the empty-battle " +
            "and ended-battle checks after load" + (full ? " and the empty-lord-party check). Let the " +
            "server save once the Report line is in. Full mode is meant for one start only." : ")."));
    }

    /// <summary>From the variable, then a file next to the module; auto when neither is set.</summary>
    private static RescueMode ReadMode()
    {
        string? mode = null;
        try { mode = Environment.GetEnvironmentVariable(ModeVariable); } catch { }

        // The variable wins whenever it holds text; the file is read only otherwise.
        if (string.IsNullOrWhiteSpace(mode))
        {
            try
            {
                var here = Path.GetDirectoryName(typeof(SubModule).Assembly.Location);
                var file = here == null ? null : Path.Combine(here, ModeFile);
                if (file != null && File.Exists(file)) mode = File.ReadAllText(file);
            }
            catch { }
        }

        // Case and surrounding white space are ignored. Any other value, an empty one or an
        // unreadable file gives auto. Example: " FULL" plus a newline in the file gives full.
        return (mode ?? "").Trim().ToLowerInvariant() switch
        {
            "full" => RescueMode.Full,
            "load" => RescueMode.Load,
            _ => RescueMode.Auto,
        };
    }

    // How many patches went in.
    private static int _patches;

    // Kept for the name guard, which is installed later.
    private static object? _harmony;

    protected override void OnBeforeInitialModuleScreenSetAsRoot()
    {
        base.OnBeforeInitialModuleScreenSetAsRoot();
        // The guard is tried here and again after game initialisation; only the second call logs
        // that the name sync type is missing.
        InstallNameGuard(lastChance: false);
    }

    public override void OnGameInitializationFinished(Game game)
    {
        base.OnGameInitializationFinished(game);
        InstallNameGuard(lastChance: true);
    }

    // Full mode closes a battle at its first failed update, the others at the third.
    private static int CloseAfterFailures => _mode == RescueMode.Full ? 1 : 3;

    /// <summary>
    /// Patch methods must be private static, since Wrap looks them up with Static and NonPublic
    /// only. Harmony binds their parameters by name, so names such as menuId, victim, index and
    /// countChange must match the patched method's. The names starting with a double underscore are
    /// Harmony's own. A missing target is logged and not counted.
    /// </summary>
    private static void Patch(object harmony, MethodBase? target, string? prefix,
                              string? finalizer, string name, int priority = -1)
    {
        if (target == null)
        {
            Log($"{name} was not found in this game version; that check is off.");
            return;
        }

        try
        {
            var harmonyMethodType = Type.GetType("HarmonyLib.HarmonyMethod, 0Harmony", throwOnError: true)!;
            object? Wrap(string? method) =>
                method == null ? null
                    : Activator.CreateInstance(harmonyMethodType,
                        typeof(SubModule).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!);

            // This is the Harmony.Patch overload taking (original, prefix, postfix, transpiler,
            // finalizer); postfix and transpiler are always null here.
            var patch = harmony.GetType().GetMethods()
                .First(m => m.Name == "Patch" && m.GetParameters().Length == 5
                            && m.GetParameters()[0].ParameterType == typeof(MethodBase));
            var prefixMethod = Wrap(prefix);
            // A priority below zero leaves Harmony's default. A priority applies only to the
            // prefix.
            if (prefixMethod != null && priority >= 0)
            {
                // HarmonyMethod.priority is a field, not a constructor argument.
                var priorityField = harmonyMethodType.GetField("priority")
                    ?? throw new MissingFieldException("HarmonyMethod.priority");
                priorityField.SetValue(prefixMethod, priority);
            }
            patch.Invoke(harmony, new object?[] { target, prefixMethod, null, null, Wrap(finalizer) });
            _patches++;
        }
        catch (Exception e)
        {
            // Invoke wraps the real error in a TargetInvocationException.
            Log($"Could not patch {name}: " + (e.InnerException ?? e).Message);
        }
    }

    private static void LoadingFinishedPrefix(MapState __instance)
    {
        // Each load reports the captivity state afresh.
        _captivityLogged = false;

        try
        {
            var menuId = __instance?.GameMenuId;
            // With no saved menu, _leavePending is not set.
            if (string.IsNullOrEmpty(menuId)) { Log("Save loaded; no menu was open in it."); return; }

            // The menu is cleared before the original runs, so the saved menu is not reopened; the
            // party is moved out on the next tick.
            __instance!.GameMenuId = null;
            _leavePending = true;
            Fix($"The save had the \"{menuId}\" menu open; the server would crash reopening it. Closed it.");
        }
        catch (Exception e) { Log("Checking the saved menu failed: " + e.GetType().Name + ": " + e.Message); }
    }

    private static bool RunOnInitPrefix(GameMenu __instance)
    {
        if (__instance == null || __instance.StringId != CrimeMenu) return true;
        _leavePending = true;
        Log("Skipped opening \"" + CrimeMenu + "\" on the server.");
        // Returning false skips only the crime menu's init; every other menu runs normally.
        return false;
    }

    private static void CheckPrefix(IEnumerable<MobileParty> parties)
    {
        try
        {
            var main = MobileParty.MainParty;
            // Only the main party is acted on, and only when it is in the list being checked.
            if (main == null || parties == null || !parties.Contains(main)) return;

            var settlement = main.CurrentSettlement;
            if (settlement == null || !settlement.IsFortification) return;
            if (main.MapFaction == null || settlement.MapFaction == null) return;
            if (!main.MapFaction.IsAtWarWith(settlement.MapFaction)) return;

            if (main.IsTransitionInProgress) main.CancelNavigationTransition();
            LeaveSettlementAction.ApplyForParty(main);
            Fix($"The main party was inside {settlement.Name} ({settlement.StringId}) of " +
                $"{settlement.MapFaction.Name}, which it is at war with. Moved it outside.");
        }
        catch (Exception e) { Log("Moving the main party out failed: " + e.GetType().Name + ": " + e.Message); }
    }

    /// <summary>Blocks the crime menu on the server.</summary>
    private static bool MenuPrefix(string menuId)
    {
        // Returning false stops the switch; the party is moved out on the next tick instead.
        if (menuId != CrimeMenu) return true;
        _leavePending = true;
        Log("Blocked the \"fortification_crime_rating\" menu on the server.");
        return false;
    }

    /// <summary>
    /// Closes the encounter and moves the main party out of its settlement.
    /// </summary>
    private static void LeaveSettlementNow()
    {
        var main = MobileParty.MainParty;

        // Each step has its own try, so a failed encounter close does not stop the move, and the
        // last line logs where the party ended up either way.
        try { PlayerEncounter.Finish(true); }
        catch (Exception e) { Log("Closing the encounter failed: " + e.GetType().Name + ": " + e.Message); }
        try
        {
            if (main?.CurrentSettlement != null)
            {
                var where = main.CurrentSettlement.Name;
                if (main.IsTransitionInProgress) main.CancelNavigationTransition();
                LeaveSettlementAction.ApplyForParty(main);
                Fix($"Moved the main party out of {where}.");
            }
        }
        catch (Exception e) { Log("Moving the main party out failed: " + e.GetType().Name + ": " + e.Message); }

        Log("Main party is " + (main?.CurrentSettlement == null ? "outside" : "still inside " + main.CurrentSettlement.Name)
            + "; open menu: " + (Campaign.Current?.CurrentMenuContext?.GameMenu?.StringId ?? "none") + ".");
    }

    /// <summary>
    /// Keeps PlayerCaptivity.Update from running on the server, and reports once when the
    /// server's own hero is a prisoner in the save.
    /// </summary>
    private static volatile bool _captivityLogged;
    // Whether this save holds the server's own hero as a prisoner, for the final report line.
    private static volatile bool _captivitySeen;

    /// <summary>
    /// This always returns false, so PlayerCaptivity.Update never runs on the server; the check
    /// below only decides whether to log. After one log or one failed read it stops asking until
    /// the next load resets _captivityLogged.
    /// </summary>
    private static bool CaptivityUpdatePrefix()
    {
        if (_captivityLogged) return false;
        try
        {
            if (PlayerCaptivity.IsCaptive)
            {
                _captivityLogged = true;
                _captivitySeen = true;
                Log("The server's own hero is a prisoner of " + (PlayerCaptivity.CaptorParty?.Name?.ToString() ?? "?") +
                    " in the save. The server keeps the captivity menu shut, so the world moves; the hero stays a prisoner.");
            }
        } catch { _captivityLogged = true; }
        return false;
    }

    /// <summary>
    /// Ends a battle that cannot end by itself: the campaign's own finalisation first,
    /// then a forced close when that fails.
    /// </summary>
    private static void CloseBattle(MapEvent mapEvent, string kind = "broken battle")
    {
        // Callers add the battle to Closed before calling. The battle is described before anything
        // changes, so the log shows its parties as they were.
        var described = Describe(mapEvent);
        foreach (var line in PartyLines(mapEvent)) Log("  " + line);

        // The campaign's own finalisation first; when it finishes the battle nothing else is needed.
        try
        {
            mapEvent.FinalizeEvent();
            if (mapEvent.IsFinalized) { Fix($"Closed {kind} {described}."); return; }
            Log("FinalizeEvent returned but the battle is not finished; forcing it.");
        }
        catch (Exception e)
        {
            Log($"FinalizeEvent failed ({e.GetType().Name}: {e.Message}); forcing it.");
        }

        // Forced close: every party on either side is detached from the battle.
        int detached = 0;
        foreach (var side in Sides(mapEvent))
        {
            List<MapEventParty> parties;
            // The list is copied first, so detaching a party cannot change the list being walked.
            try { parties = side.Parties?.ToList() ?? new List<MapEventParty>(); }
            catch { continue; }
            foreach (var entry in parties)
            {
                try
                {
                    if (entry?.Party != null && entry.Party.MapEventSide != null)
                    {
                        entry.Party.MapEventSide = null;
                        detached++;
                    }
                }
                catch (Exception e) { Log("  Could not detach " + Name(entry) + ": " + e.Message); }
            }
        }
        try
        {
            // Marks the event finished (state 2) and its finish as called.
            var stateField = typeof(MapEvent).GetField("_state", BindingFlags.Instance | Any);
            if (stateField != null) stateField.SetValue(mapEvent, Enum.ToObject(stateField.FieldType, 2));
            typeof(MapEvent).GetField("_isFinishCalled", BindingFlags.Instance | Any)?.SetValue(mapEvent, true);
        }
        catch (Exception e) { Log("  Could not mark the battle finished: " + e.Message); }

        // A raid or forced levy left behind puts its village back to normal.
        try
        {
            // A village is put back only from an in-between state; a looted one stays looted.
            var village = mapEvent.MapEventSettlement?.Village;
            if ((mapEvent.IsRaid || mapEvent.IsForcingSupplies || mapEvent.IsForcingVolunteers)
                && village != null && village.VillageState != Village.VillageStates.Normal
                && village.VillageState != Village.VillageStates.Looted)
                ChangeVillageStateAction.ApplyBySettingToNormal(mapEvent.MapEventSettlement);
        }
        catch (Exception e) { Log("  Could not put the village back: " + e.Message); }

        // The battle is reported as closed even when marking it finished failed above.
        Fix($"Force-closed {kind} {described} ({detached} parties detached).");
    }

    // ---------- hero data the save lost, which crashes the server ----------

    /// <summary>
    /// A hero that was killed but is saved alive with his hero data gone is marked dead
    /// before he loads. A hero that was never killed is left as he is.
    /// </summary>
    private static void HeroAfterLoadPrefix(Hero __instance)
    {
        try
        {
            // This skips when either reflected field is absent in this game version. Only heroes
            // missing their perks or developer go on to the check below.
            if (__instance == null || __instance.HeroState == Hero.CharacterStates.Dead
                || HeroPerks == null || HeroDeveloper == null) return;
            if (HeroPerks.GetValue(__instance) != null && HeroDeveloper.GetValue(__instance) != null) return;

            var name = __instance.Name?.ToString() ?? "?";
            // Only a hero carrying a death mark is marked dead; one without is logged and loads as
            // it is.
            if (__instance.DeathMark == KillCharacterAction.KillCharacterActionDetail.None)
            {
                Log($"Hero {__instance.StringId} ({name}) has no hero data but was never killed; left as is.");
                return;
            }

            var state = __instance.HeroState;
            // The state changes before the original AfterLoad runs on this hero.
            __instance.ChangeState(Hero.CharacterStates.Dead);
            Fix($"Hero {__instance.StringId} ({name}) was killed ({__instance.DeathMark}) but the save still had the hero " +
                $"{state} with the hero data gone; the server would crash loading it. Marked the hero dead.");
        }
        catch (Exception e) { Log("Checking hero " + (__instance?.StringId ?? "?") + " failed: " + e.GetType().Name + ": " + e.Message); }
    }

    /// <summary>
    /// This finalizer is installed only in load and full mode. Returning null swallows the
    /// exception, so this hero's AfterLoad stops where it threw and loading goes on with the next
    /// hero.
    /// </summary>
    private static Exception? HeroAfterLoadFinalizer(Hero __instance, Exception? __exception)
    {
        if (__exception == null) return null;

        string id;
        try { id = __instance?.StringId ?? "?"; }
        catch { id = "?"; }
        Fix($"Hero {id} failed to load: {__exception.GetType().Name}: {__exception.Message}. Skipped it so the rest of the save loads.");
        return null;
    }

    // ---------- wars with a faction that lost its leader ----------

    private static Exception? RelationScoreFinalizer(IFaction factionDeclaresWar, IFaction factionDeclaredWar,
                                                     IFaction evaluatingFaction, ref float __result, Exception? __exception)
    {
        if (__exception == null) return null;
        // Only a NullReferenceException where a faction lacks its leader, or its leader lacks a
        // clan, is swallowed; anything else is rethrown as it was.
        if (__exception is not NullReferenceException) return __exception;

        // The first reason found, in the order declaring, declared, evaluating, names the case.
        var reason = NoLeader(factionDeclaresWar) ?? NoLeader(factionDeclaredWar) ?? NoLeader(evaluatingFaction);
        if (reason == null) return __exception;

        // 0 stands for a neutral relation. Each distinct reason is reported only once.
        __result = 0f;
        bool first;
        lock (Gate) first = NoLeaderSeen.Add(reason);
        if (first)
        {
            string trace;
            // The current call's stack, not the exception's, shows which caller was weighing the
            // war.
            try { trace = new StackTrace(false).ToString(); }
            catch { trace = ""; }
            var what = trace.IndexOf("CallToWar", StringComparison.Ordinal) >= 0 ? "A call to war" : "Weighing a war";
            Fix($"{what} crashed ({FactionLabel(factionDeclaresWar)} against {FactionLabel(factionDeclaredWar)}) because " +
                $"{reason}. Counted that relation as neutral so the war goes on and the server keeps running.");
        }
        return null;
    }

    private static Exception? WarDeclaredFinalizer(IFaction faction1, IFaction faction2, Exception? __exception)
    {
        if (__exception == null) return null;

        string trace;
        try { trace = __exception.StackTrace ?? ""; }
        catch { trace = ""; }
        // Only failures whose stack passes through the call-to-war decision are swallowed; all
        // others are passed on.
        if (!IsCallToWarError(trace)) return __exception;

        Fix($"Skipped 1 call to war that crashed ({FactionLabel(faction1)} against {FactionLabel(faction2)}): " +
            $"{__exception.GetType().Name}: {__exception.Message.TrimEnd('.')}. The war itself is declared.");
        Log("  " + trace.Replace(Environment.NewLine, Environment.NewLine + "  "));
        return null;
    }

    /// <summary>Whether a stack trace comes from a call to war after a declaration.</summary>
    public static bool IsCallToWarError(string trace)
    {
        // This is a plain ordinal substring match on method names; an empty trace never matches.
        return !string.IsNullOrEmpty(trace)
            && (trace.IndexOf("ProposeCallToWarAgreementDecision", StringComparison.Ordinal) >= 0
                || trace.IndexOf("Kingdom.AddDecision", StringComparison.Ordinal) >= 0);
    }

    /// <summary>Why a faction cannot be weighed in a war, or null when it can.</summary>
    private static string? NoLeader(IFaction? faction)
    {
        try
        {
            // A missing faction counts as a reason too.
            if (faction == null) return "a kingdom is missing";
            var leader = faction.Leader;
            if (leader == null) return FactionLabel(faction) + " has no leader";
            if (leader.Clan == null) return "the leader of " + FactionLabel(faction) + " has no clan";
            return null;
        }
        catch (Exception e) { return FactionLabel(faction) + " could not be read (" + e.GetType().Name + ")"; }
    }

    private static string FactionLabel(IFaction? faction)
    {
        if (faction == null) return "?";
        try
        {
            var name = faction.Name?.ToString();
            return !string.IsNullOrEmpty(name) ? name + " [" + faction.StringId + "]" : faction.StringId ?? "?";
        }
        catch { return "?"; }
    }

    // ---------- deaths of heroes missing from their troop list ----------

    private static void MakeDeadPrefix(Hero victim, out Hero? __state)
    {
        // The previous hero is kept in __state and put back by the finalizer, so a death applied
        // inside another death restores the outer one. The finalizer runs even when MakeDead
        // throws, so _dyingHero never outlives the call.
        __state = _dyingHero;
        _dyingHero = victim;
    }

    private static Exception? MakeDeadFinalizer(Exception? __exception, Hero? __state)
    {
        _dyingHero = __state;
        return __exception;
    }

    private static void RosterIndexPrefix(TroopRoster __instance, int index, int countChange, out int? __state)
    {
        var hero = _dyingHero;
        // __state holds the index only when a death is being applied on this thread, the change
        // removes men (countChange zero or less), the index lies outside the roster and the dying
        // hero is not on it. Otherwise it is null and the finalizer passes any exception on.
        // Example: index 5 on a roster of 5 that does not hold the hero gives 5.
        __state = hero == null || countChange > 0 || (index >= 0 && index < __instance.Count)
                  || __instance.FindIndexOfTroop(hero.CharacterObject) >= 0
            ? default(int?)
            : index;
    }

    private static Exception? RosterIndexFinalizer(TroopRoster __instance, int countChange, ref int __result,
                                                   Exception? __exception, int? __state)
    {
        // Only an IndexOutOfRangeException from a change the prefix marked is swallowed, and -1 is
        // returned in its place. _dyingHero is still set here because MakeDead's finalizer runs
        // only after this nested call has ended.
        if (__exception == null || !__state.HasValue || __exception is not IndexOutOfRangeException) return __exception;

        __result = -1;
        try
        {
            var hero = _dyingHero;
            var id = hero?.StringId ?? "?";
            bool first;
            lock (Gate) first = RosterSkipSeen.Add(id);
            if (first)
            {
                var owner = RosterOwner?.GetValue(__instance) as PartyBase;
                var where = owner != null
                    ? owner.Name?.ToString() + " [" + (owner.MobileParty?.StringId ?? owner.Settlement?.StringId ?? "?") + "]"
                    : "a party";
                Fix($"Hero {id} ({hero?.Name?.ToString() ?? "?"}, clan {hero?.Clan?.Name?.ToString() ?? "none"}) could not be " +
                    $"taken off the troop list of {where}: the hero was not on it (index {__state.Value}, the list has " +
                    $"{__instance.Count}, change {countChange}). Skipped that change so the death goes on and the server keeps running.");
            }
        }
        catch (Exception e) { Log("Describing a skipped troop list change failed: " + e.GetType().Name + ": " + e.Message); }
        return null;
    }

    // ---------- names ----------

    /// <summary>
    /// Patches Hero.SetName when Coop's hero name sync is of the build that stops the server
    /// on a hero named with no first name.
    /// </summary>
    private static void InstallNameGuard(bool lastChance)
    {
        // The first call leaves the guard open when the type is not found yet; the last call
        // closes it either way.
        if (_nameGuardDone || _harmony == null || !GameNetwork.IsDedicatedServer) return;
        try
        {
            // The type is looked up by name, so a missing type gives null rather than an error.
            var name = Type.GetType("HarmonyLib.AccessTools, 0Harmony")
                ?.GetMethod("TypeByName", BindingFlags.Static | BindingFlags.Public, null,
                    new[] { typeof(string) }, null)?.Invoke(null, new object[] { NameDataType }) as Type;
            if (name == null)
            {
                if (lastChance)
                {
                    _nameGuardDone = true;
                    Log("Coop's hero name sync (" + NameDataType + ") was not found; the no-first-name check is off.");
                }
                return;
            }
            // The guard is marked done before the shape check, so a changed type is not checked
            // again.
            _nameGuardDone = true;

            if (name.GetProperty("FirstName", Any)?.PropertyType != typeof(string)
                || name.GetConstructor(Any, null, new[] { typeof(Hero), typeof(TextObject), typeof(TextObject) }, null) == null)
            {
                Log("This Coop build already takes a hero name with no first name (" + NameDataType
                    + " changed); the no-first-name check is off.");
                return;
            }

            var before = _patches;
            Patch(_harmony, typeof(Hero).GetMethod("SetName", Any, null, new[] { typeof(TextObject), typeof(TextObject) }, null),
                nameof(SetNamePrefix), null, "Hero.SetName", priority: FirstPriority);
            // Patch logs instead of throwing, so a rise in the count is the only sign the patch
            // went in.
            if (_patches > before)
                Log("No-first-name check on: this Coop build stops the server on a hero named with no " +
                    "first name (Coop #4104, a boy being born); such a name is filled in before Coop sends it.");
        }
        catch (Exception e) { Log("The no-first-name check could not start: " + (e.InnerException ?? e).Message); }
    }

    private static void SetNamePrefix(Hero __instance, ref TextObject? fullName, ref TextObject? firstName)
    {
        // The arguments are ref, so the names filled in here are what SetName receives. When both
        // are missing they become one shared empty TextObject; when one is missing it is copied
        // from the other. "which" is decided before filling.
        if (fullName != null && firstName != null) return;

        var empty = fullName == null && firstName == null;
        var which = empty ? "name at all" : firstName == null ? "first name" : "full name";
        // Example: a full name with a null first name leaves both pointing to the full name.
        if (empty) fullName = firstName = new TextObject("");
        else if (firstName == null) firstName = fullName;
        else fullName = firstName;
        // Logged once per hero; a clan refresh names the same hero on every pass.
        try
        {
            var id = __instance?.StringId ?? "?";
            bool first;
            lock (Gate) first = NameFixSeen.Add(id);
            if (first && empty) Fix($"Hero {id} (from {__instance?.CharacterObject?.OriginalCharacter?.StringId ?? "?"}) was " +
                $"named with no {which}, which stops the server in this Coop build (Coop #4104). Gave it an " +
                $"empty name so the server keeps running. A child of a player gets his real name right " +
                $"after, and Coop sends that name to the players.");
            else if (first) Fix($"Hero {id} ({fullName}, clan {__instance?.Clan?.Name?.ToString() ?? "none"}) was " +
                $"named with no {which}, which stops the server in this Coop build. Used the other name " +
                $"for both, as the game does when a save loads, so the server keeps running and the " +
                $"players get the same name.");
        }
        catch (Exception e) { Log("Describing a filled in hero name failed: " + e.GetType().Name + ": " + e.Message); }
    }

    // ---------- births ----------

    /// <summary>
    /// Hands the parents of a birth to CreateHero, per thread, and repairs their characters first.
    /// </summary>
    private static void DeliverOffSpringPrefix(Hero mother, Hero father, out Hero[]? __state)
    {
        // This saves and restores like MakeDead: the finalizer puts back the outer birth's
        // parents, even when DeliverOffSpring throws.
        __state = _birthParents;
        _birthParents = new[] { mother, father };

        // Both parents' characters are repaired before the child is made from them.
        RepairParent(mother);
        RepairParent(father);
    }

    /// <summary>
    /// Gives a parent's character a culture (the hero's own) and a body range (from the
    /// original character, the main hero's template or a lord template) when it has none.
    /// </summary>
    private static void RepairParent(Hero? parent)
    {
        var character = parent?.CharacterObject;
        if (character == null) return;

        try
        {
            BasicCharacterObject basic = character;
            var done = new List<string>();
            var from = new List<string>();
            // The culture is copied only when the character has none and the hero has one.
            if (basic.Culture == null && parent!.Culture != null)
            {
                basic.Culture = parent.Culture;
                done.Add("culture"); from.Add($"the hero's own culture {parent.Culture.StringId}");
            }
            if (basic.BodyPropertyRange == null && SetBodyRange != null)
            {
                // The body comes from the character's original, then the main_hero object, then a
                // lord template with a body range. Null candidates are passed over.
                var template = new[] { character.OriginalCharacter,
                    Game.Current.ObjectManager.GetObject<CharacterObject>("main_hero") }
                    .FirstOrDefault(candidate => candidate?.BodyPropertyRange != null)
                    ?? SafeTemplate(character.IsFemale, character.Race, needsBody: true, parent!.Culture);
                if (template?.BodyPropertyRange != null)
                {
                    SetBodyRange.Invoke(character, new object[] { template.BodyPropertyRange });
                    done.Add("body shape"); from.Add(template.StringId);
                }
            }
            if (done.Count > 0)
                Fix($"Hero {parent!.Name?.ToString() ?? "?"} [{parent.StringId}] had no " + string.Join(" or ", done) +
                    " on the server, filled them from " + string.Join(" and ", from) + " before the birth " +
                    "so it doesn't stop the server (Coop #4104).");
        }
        catch (Exception e) { Log("Repairing a parent before a birth failed: " + e.GetType().Name + ": " + e.Message); }
    }

    private static System.Exception? DeliverOffSpringFinalizer(System.Exception? __exception, Hero[]? __state)
    {
        _birthParents = __state;
        return __exception;
    }

    private static void CreateHeroPrefix(ref CharacterObject character, bool useCharacterAsTemplate)
    {
        var parents = _birthParents;
        // This acts only during a birth on this thread, only when the character is used as a
        // template, and only for a hero's character. The ref argument is replaced before
        // CreateHero reads it.
        if (parents == null || !useCharacterAsTemplate || character == null || !character.IsHero) return;
        try
        {
            var broken = Broken(character);
            if (broken == null) return;
            // The hero whose character is the template, and the other parent.
            var mother = character.HeroObject;
            // When the template's hero is not parents[0], parents[0] is taken as the other parent.
            var father = ReferenceEquals(mother, parents[0]) ? parents[1] : parents[0];
            var template = SafeTemplate(character.IsFemale, character.Race, mother?.Culture, father?.Culture);
            var who = (mother?.Name?.ToString() ?? "?") + " [" + (mother?.StringId ?? "?") + "]";
            if (template == null)
            {
                Log($"Child of hero {who} copies a broken character ({broken}) and no lord template was found to use instead.");
                return;
            }
            character = template;
            Fix($"Child of hero {who} would have copied that hero's broken character ({broken}, as a player hero has in " +
                $"this Coop build), used {template.StringId} instead so the birth doesn't stop the server (Coop #4104).");
        }
        catch (Exception e) { Log("Checking a newborn's template failed: " + e.GetType().Name + ": " + e.Message); }
    }

    /// <summary>What on this character crashes the server when CreateHero reads it, or null.</summary>
    private static string? Broken(CharacterObject character)
    {
        // Example: no culture and a null _basicName give "no culture and no name". A culture with
        // battle gear but no stealth gear is broken; one with neither is not.
        var problems = new List<string>();
        var culture = ((BasicCharacterObject)character).Culture;
        if (culture == null)
        {
            problems.Add("no culture");
        }
        else if (culture is CultureObject cultureObject && cultureObject.DefaultBattleEquipmentRoster != null
            && cultureObject.DefaultStealthEquipmentRoster == null)
        {
            problems.Add("a culture with no stealth gear");
        }
        if (BasicName != null && BasicName.GetValue(character) == null) problems.Add("no name");
        return problems.Count > 0 ? string.Join(" and ", problems) : null;
    }

    /// <summary>
    /// A lord template of the given gender that CreateHero can use: the given cultures' own,
    /// then any loaded culture's, then a living lord's, one of the same race first.
    /// </summary>
    private static CharacterObject? SafeTemplate(bool female, int race, params CultureObject?[] cultures) =>
        SafeTemplate(female, race, false, cultures);

    private static CharacterObject? SafeTemplate(bool female, int race, bool needsBody, params CultureObject?[] cultures)
    {
        // The order is the given cultures' lord templates, then every loaded culture's, then
        // living lords' characters. Each is kept only if it has the same gender, is not broken,
        // and has a body range when needsBody is set.
        IEnumerable<CharacterObject> pool =
            cultures.Where(culture => culture != null)
                .Concat(Game.Current.ObjectManager.GetObjectTypeList<CultureObject>())
                .SelectMany(culture => culture!.LordTemplates ?? Enumerable.Empty<CharacterObject>())
                .Concat(Hero.AllAliveHeroes.Where(hero => hero.IsLord)
                    .Select(hero => hero.CharacterObject))
                .Where(template => template != null && template.IsFemale == female && Broken(template) == null
                    && (!needsBody || template.BodyPropertyRange != null));
        // Same race comes first, then any race; the result is null when nothing passes. The pool
        // is lazy and is walked twice.
        return pool.FirstOrDefault(template => ((BasicCharacterObject)template).Race == race)
            ?? pool.FirstOrDefault();
    }

    // ---------- battles that cannot finish by themselves ----------

    // Battles with a side that has no healthy men, which cannot finish by themselves.
    // The first pass remembers them, the second closes the ones still empty; raids are left out.
    private static void CheckEmptyBattles(bool act)
    {
        List<MapEvent> battles;
        try { battles = Campaign.Current?.MapEventManager?.MapEvents?.ToList() ?? new List<MapEvent>(); }
        catch (Exception e) { Log($"Reading the battles failed: {e.GetType().Name}: {e.Message}"); return; }

        var empty = 0;
        foreach (var mapEvent in battles)
        {
            try
            {
                if (mapEvent == null || mapEvent.IsFinalized || mapEvent.IsRaid) continue;
                lock (Gate) { if (Closed.Contains(mapEvent)) continue; }
                var sides = Sides(mapEvent).ToArray();
                // Index 0 is taken as the defenders and index 1 as the attackers, as in
                // PartyLines.
                if (sides.Length != 2) continue;
                var defenders = HealthyMen(sides[0]);
                var attackers = HealthyMen(sides[1]);
                if (defenders > 0 && attackers > 0) continue;
                // EmptyCandidates is touched only from the tick, so it is not locked. The second
                // pass acts only on battles recorded by the first and still empty.
                if (!act) { EmptyCandidates.Add(mapEvent); continue; }
                if (!EmptyCandidates.Contains(mapEvent)) continue;
                empty++;

                Log($"Battle {Describe(mapEvent)} has {defenders} defending and {attackers} attacking men; it cannot finish by itself.");
                // The side that still has men is made the winner. When both sides are empty, no
                // winner is forced.
                if (defenders > 0) mapEvent.SetOverrideWinner(BattleSideEnum.Defender);
                else if (attackers > 0) mapEvent.SetOverrideWinner(BattleSideEnum.Attacker);
                // The battle is marked closed before closing, so a failed close is retried neither
                // here nor by UpdateFinalizer.
                lock (Gate) Closed.Add(mapEvent);
                CloseBattle(mapEvent, "empty battle");
            }
            catch (Exception e) { Log($"Checking battle {Describe(mapEvent)} failed: {e.GetType().Name}: {e.Message}"); }
        }

        if (act) Log($"Checked {battles.Count} battles for an empty side; {empty} found.");
    }

    /// <summary>
    /// Frees parties that still point to a battle that has already ended. A party is freed only
    /// when it is seen pointing to the same ended battle on both passes.
    /// </summary>
    private static void CheckEndedBattleLinks(bool act)
    {
        HashSet<MapEvent> live;
        List<PartyBase> parties;
        try
        {
            live = new HashSet<MapEvent>(Campaign.Current?.MapEventManager?.MapEvents
                ?? Enumerable.Empty<MapEvent>());
            parties = (MobileParty.All ?? Enumerable.Empty<MobileParty>())
                .Where(party => party != null)
                .Select(party => party.Party)
                .Concat((Settlement.All ?? Enumerable.Empty<Settlement>()).Where(settlement => settlement != null)
                    .Select(settlement => settlement.Party))
                .Where(party => party != null)
                .ToList()!;
        }
        catch (Exception e) { Log($"Reading the parties failed: {e.GetType().Name}: {e.Message}"); return; }

        var freed = new Dictionary<MapEvent, List<string>>();
        foreach (var party in parties)
        {
            try
            {
                var link = party.MapEvent;
                // A link is stale when its battle is finalized or no longer in the manager's list.
                if (link == null || (!link.IsFinalized && live.Contains(link))) continue;
                if (!act) { LinkCandidates[party] = link; continue; }
                // A party is freed only when the second pass sees the same battle object the first
                // pass recorded for it.
                if (!LinkCandidates.TryGetValue(party, out var previous) || !ReferenceEquals(previous, link)) continue;
                if (!freed.TryGetValue(link, out var names)) freed[link] = names = new List<string>();
                names.Add(party.Name?.ToString() ?? "?");
                party.MapEventSide = null;
            }
            catch (Exception e) { Log($"Freeing {(party.Name?.ToString() ?? "?")} from an ended battle failed: {e.GetType().Name}: {e.Message}"); }
        }

        if (!act) return;
        foreach (var pair in freed)
            Fix($"Freed {pair.Value.Count} parties from a battle that had already ended ({Describe(pair.Key)}): " +
                string.Join(", ", pair.Value) + ".");
        Log($"Checked parties for links to an ended battle; {freed.Values.Sum(names => names.Count)} freed.");
    }

    /// <summary>
    /// In full mode, resets a lord whose party has no healthy men: his prisoners escape, the
    /// other heroes in the party become fugitives, his army is left or disbanded, and he
    /// becomes a fugitive himself, to come back in a settlement and raise a new party.
    /// Player parties, parties in a battle and leaders who are prisoners are left alone.
    /// </summary>
    private static void CheckEmptyLordParties()
    {
        int reset = 0;

        List<MobileParty> parties;
        try { parties = MobileParty.All?.ToList() ?? new List<MobileParty>(); }
        catch (Exception e) { Log($"Reading the parties failed: {e.GetType().Name}: {e.Message}"); return; }

        foreach (var party in parties)
        {
            var who = "?";
            try
            {
                if (party == null || !party.IsActive || !party.IsLordParty || party.IsMainParty || party.IsDisbanding) continue;
                var leader = party.LeaderHero;
                if (leader == null || !leader.IsAlive || leader.IsHumanPlayerCharacter || leader.IsPrisoner) continue;
                // Party ids starting with "Player", in any letter case, are taken as player
                // parties and skipped.
                if ((party.StringId ?? "").StartsWith("Player", StringComparison.OrdinalIgnoreCase)) continue;
                if (party.MapEvent != null || party.MemberRoster.TotalHealthyCount > 0) continue;
                // Wounded men are allowed only when the one wounded is the leader himself: a
                // wounded leader with 1 wounded man passes, while 2 wounded skip the party.
                if (party.MemberRoster.TotalWounded > (leader.IsWounded ? 1 : 0)) continue;
                who = leader.Name?.ToString() ?? leader.StringId;
                var clan = leader.Clan?.Name?.ToString() ?? "no clan";

                // The rosters are copied before the loops, since freeing prisoners and making
                // heroes fugitives change them.
                var prisoners = party.PrisonRoster.GetTroopRoster().ToList();
                foreach (var entry in prisoners)
                {
                    var hero = entry.Character?.HeroObject;
                    if (hero != null && hero.IsAlive) EndCaptivityAction.ApplyByEscape(hero, null, false);
                }
                var members = party.MemberRoster.GetTroopRoster().ToList();
                foreach (var entry in members)
                {
                    var hero = entry.Character?.HeroObject;
                    if (hero != null && !ReferenceEquals(hero, leader) && hero.IsAlive)
                        MakeHeroFugitiveAction.Apply(hero, false);
                }

                var army = party.Army;
                if (army != null)
                {
                    // Only the army's leader party disbands the army; a member party just leaves
                    // it.
                    if (ReferenceEquals(army.LeaderParty, party)) DisbandArmyAction.ApplyByArmyLeaderIsDead(army);
                    else party.Army = null;
                }

                // The leader is made a fugitive last, after his prisoners, companions and army
                // have been dealt with.
                MakeHeroFugitiveAction.Apply(leader, false);
                reset++;
                Fix($"Reset {who} ({clan}): the party had no healthy " +
                    $"men and could not move. The lord will come back in a settlement and raise a new party.");
            }
            catch (Exception e) { Log($"Resetting {who} failed: {e.GetType().Name}: {e.Message}"); }
        }
        Log($"Checked lord parties for an empty party; {reset} reset.");
    }

    private static int HealthyMen(MapEventSide side)
    {
        var total = 0;
        List<MapEventParty> parties;
        // A side or party that cannot be read counts as 0 healthy men, which makes its side count
        // as empty.
        try { parties = side.Parties?.ToList() ?? new List<MapEventParty>(); } catch { return 0; }
        foreach (var party in parties)
        {
            try { total += party?.Party?.NumberOfHealthyMembers ?? 0; } catch { }
        }
        return total;
    }

    /// <summary>
    /// Returning null swallows the exception, so one battle's failing update does not stop the rest
    /// of the tick. The battle is only queued here; it is closed later from OnApplicationTick,
    /// outside its own Update.
    /// </summary>
    private static Exception? UpdateFinalizer(MapEvent __instance, Exception? __exception)
    {
        if (__instance == null) return __exception;

        if (__exception == null)
        {
            // A good update after a string of bad ones: the battle is fine again.
            if (Failures.Count == 0) return null;
            lock (Gate) Failures.Remove(__instance);
            return null;
        }

        lock (Gate)
        {
            // Already closed: nothing more to do for it.
            if (Closed.Contains(__instance)) return null;
            Failures.TryGetValue(__instance, out var count);
            Failures[__instance] = ++count;
            // Logged outlives the count, so a battle that fails again after a good update does not
            // print its stack trace a second time.
            if (count == 1 && Logged.Add(__instance))
                Log($"Battle {Describe(__instance)} failed its update: " +
                    __exception.GetType().Name + ": " + __exception.Message + Environment.NewLine +
                    __exception.StackTrace);
            // At the limit, or once its finish was already called, the battle is queued to be closed.
            if (count == CloseAfterFailures || FinishCalled(__instance))
                if (!ToClose.Contains(__instance)) ToClose.Add(__instance);
        }
        return null;
    }

    private static bool FinishCalled(MapEvent mapEvent)
    {
        // A missing or unreadable field counts as not finished.
        try { return IsFinishCalled?.GetValue(mapEvent) is bool done && done; }
        catch { return false; }
    }

    // ---------- the server's tick ----------

    protected override void OnApplicationTick(float dt)
    {
        base.OnApplicationTick(dt);
        // Nothing runs, and the clock does not start, until a campaign exists.
        if (Campaign.Current == null) return;

        // The flag is cleared before acting, so a menu blocked while the party is being moved sets
        // it again for the next tick rather than being lost.
        if (_leavePending)
        {
            _leavePending = false;
            LeaveSettlementNow();
        }

        List<MapEvent>? toClose = null;
        // The queue is swapped out and every battle is marked Closed under the lock, then closed
        // outside it. This way UpdateFinalizer never queues a battle that is already being closed,
        // and the game calls in CloseBattle never run while Gate is held.
        lock (Gate)
        {
            if (ToClose.Count > 0)
            {
                toClose = ToClose.ToList();
                ToClose.Clear();
                foreach (var mapEvent in toClose) Closed.Add(mapEvent);
            }
        }
        if (toClose != null)
            foreach (var mapEvent in toClose) CloseBattle(mapEvent, "broken battle");

        // The clock starts at the first tick that has a campaign and is never restarted. The
        // delayed checks and the report therefore run once per process, counted in wall-clock
        // seconds, not game time: empty battles at 20 and 25 s, ended-battle links at 30 and 35 s,
        // lord parties at 40 s, and the report at 60 s.
        if (_campaignSeen == DateTime.MinValue) _campaignSeen = DateTime.UtcNow;
        var seconds = (DateTime.UtcNow - _campaignSeen).TotalSeconds;

        // Each check comes in a pair. The first pass only records candidates, and the second, five
        // seconds later, acts only on those still in the same state, so a battle or link caught in
        // passing is left alone.
        if (!_emptySeen && seconds >= 20) { _emptySeen = true; CheckEmptyBattles(false); }
        if (!_emptyChecked && seconds >= 25) { _emptyChecked = true; CheckEmptyBattles(true); }
        if (!_linksSeen && seconds >= 30) { _linksSeen = true; CheckEndedBattleLinks(false); }
        if (!_linksChecked && seconds >= 35) { _linksChecked = true; CheckEndedBattleLinks(true); }
        if (!_partiesChecked && seconds >= 40)
        {
            _partiesChecked = true;
            if (_mode == RescueMode.Full) CheckEmptyLordParties();
        }

        if (!_reported && seconds >= 60)
        {
            _reported = true;
            string[] fixes;
            lock (Gate) fixes = Fixes.ToArray();

            const string prisoner = "The server's own hero is a prisoner in this save, and the captivity menu stays shut while this module loads.";
            if (fixes.Length == 0)
                Log(_captivitySeen
                    ? "Report: nothing to fix was found. " + prisoner
                    : "Report: nothing to fix was found. This save does not have the problems this module knows.");
            else
                Log((_mode == RescueMode.Full
                        ? $"Report: fixed {fixes.Length} problem(s). Save now to keep the fixes. Full mode is meant for one start only."
                        : $"Report: fixed {fixes.Length} problem(s). The next save keeps the fixes.")
                    + (_captivitySeen ? " " + prisoner : ""));
        }
    }

    // ---------- helpers ----------

    private static void Fix(string text)
    {
        lock (Gate) Fixes.Add(text);
        Log("FIXED: " + text);
    }

    private static IEnumerable<MapEventSide> Sides(MapEvent mapEvent)
    {
        MapEventSide[]? sides = null;
        // The private array is read; null entries are dropped, and an unreadable array gives no
        // sides, which CheckEmptyBattles skips.
        try { sides = typeof(MapEvent).GetField("_sides", Any)?.GetValue(mapEvent) as MapEventSide[]; }
        catch { }
        return sides?.Where(side => side != null) ?? Enumerable.Empty<MapEventSide>();
    }

    private static IEnumerable<string> PartyLines(MapEvent mapEvent)
    {
        var index = 0;
        foreach (var side in Sides(mapEvent))
        {
            var label = index++ == 0 ? "Defenders" : "Attackers";
            List<MapEventParty> parties;
            try { parties = side.Parties?.ToList() ?? new List<MapEventParty>(); }
            catch (Exception e)
            {
                parties = new List<MapEventParty>();
                label += " (could not read: " + e.Message + ")";
            }
            yield return label + ": " + parties.Count + " parties";
            foreach (var party in parties) yield return "    " + Name(party);
        }
    }

    private static string Name(MapEventParty? party)
    {
        if (party == null) return "<empty slot>";
        try
        {
            var owner = party.Party;
            if (owner == null) return "<party missing>";
            return owner.Name?.ToString() + " [" + (owner.MobileParty?.StringId ?? owner.Settlement?.StringId ?? "?") + "]";
        }
        catch (Exception e) { return "<unreadable: " + e.Message + ">"; }
    }

    private static string Describe(MapEvent mapEvent)
    {
        try
        {
            var settlement = mapEvent.MapEventSettlement?.Name?.ToString();
            return "'" + mapEvent?.ToString() + "'" + (settlement != null ? " at " + settlement : "");
        }
        catch { return "<unreadable battle>"; }
    }

    private static void Log(string text)
    {
        // Control characters and line separators become spaces, so a multi-line stack trace prints
        // as one line. Each output has its own try, so one failing does not stop the other.
        var line = Tag + Regex.Replace(text ?? "", "[\\p{Cc}\\u2028\\u2029]", " ").Replace("@DS@", "@DS ");
        try { TaleWorlds.Library.Debug.Print(line, 0, TaleWorlds.Library.Debug.DebugColor.White, 17592186044416UL); }
        catch { }
        try { Console.WriteLine(line); }
        catch { }
    }
}
