/*
 * Keeps AI kingdoms from starting wars against kingdoms led by players by patching three game
 * methods with Harmony. Patch runs once to attach the hooks. Tick, called repeatedly with the list
 * of registered players, rebuilds a shared set of player kingdoms every two seconds. Each hook
 * asks Blocks, which reads only that set and the server setting. Until a Tick has filled the set,
 * every hook lets the war go ahead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrilin.ServerRules;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Election;

namespace LorbeLia;

/// <summary>
/// Player kingdom protection: blocks the AI side of a war that would put a player
/// kingdom at war.
///
/// Three hooks:
///
///  - KingdomDecisionProposalBehavior.ConsiderWar is where the AI decides to put a war
///    decision up for a vote.
///  - GetRandomWarDecision is the same decision being picked: a war that comes out of it
///    never goes through ConsiderWar at all.
///  - DeclareWarAction.ApplyByKingdomDecision is the last gate: it carries both kingdoms,
///    so it catches a proposal made some other way.
/// </summary>
internal static class KingdomProtection
{
    /// <summary>
    /// Set before any lookup in Patch, so a failed or partial attempt is never retried.
    /// </summary>
    private static bool _patched;
    /// <summary>
    /// Tick swaps in a whole new set rather than changing the old one, so a hook that has read the
    /// reference sees a complete set.
    /// </summary>
    private static volatile HashSet<Kingdom> _playerKingdoms = new HashSet<Kingdom>();
    /// <summary>
    /// Starts at float.MaxValue so the first Tick refreshes at once; adding dt to it still leaves
    /// it at or above 2.
    /// </summary>
    private static float _sinceRefresh = float.MaxValue;
    private static float _sinceReport;
    private static int _proposalsStopped;
    /// <summary>
    /// _readFailed is cleared by the next successful read, so each run of read failures logs once.
    /// _checkFailed is never cleared, so only the first failed check is logged.
    /// </summary>
    private static bool _readFailed, _checkFailed;

    public static void Patch(Harmony harmony)
    {
        if (_patched) return;
        _patched = true;

        var resolved = new List<string>();
        var missing = new List<string>();

        try
        {
            var behavior = AccessTools.TypeByName("TaleWorlds.CampaignSystem.CampaignBehaviors.KingdomDecisionProposalBehavior");

            // A null behaviour type falls through as a missing method. The return-type check stops
            // a same-named method with another signature from being patched.
            var considerWar = behavior == null ? null
                : AccessTools.Method(behavior, "ConsiderWar", new[] { typeof(Clan), typeof(Kingdom), typeof(IFaction) }, null);
            if (considerWar == null || considerWar.ReturnType != typeof(bool)) missing.Add("ConsiderWar(Clan, Kingdom, IFaction)");
            else { harmony.Patch(considerWar, prefix: new HarmonyMethod(typeof(KingdomProtection), nameof(ConsiderWarPrefix)) { priority = Priority.First }); resolved.Add("ConsiderWar"); }

            var randomWar = behavior == null ? null
                : AccessTools.Method(behavior, "GetRandomWarDecision", new[] { typeof(Clan) }, null);
            // Priority.Last makes this postfix run after other postfixes, so it judges the
            // decision that would actually be returned.
            if (randomWar == null || !typeof(KingdomDecision).IsAssignableFrom(randomWar.ReturnType)) missing.Add("GetRandomWarDecision(Clan)");
            else { harmony.Patch(randomWar, postfix: new HarmonyMethod(typeof(KingdomProtection), nameof(RandomWarPostfix)) { priority = Priority.Last }); resolved.Add("GetRandomWarDecision"); }

            var apply = AccessTools.Method(typeof(DeclareWarAction), "ApplyByKingdomDecision", new[] { typeof(IFaction), typeof(IFaction) }, null);
            // Each hook resolves on its own, so one missing method does not stop the others from
            // being patched.
            if (apply == null || !apply.IsStatic) missing.Add("DeclareWarAction.ApplyByKingdomDecision(IFaction, IFaction)");
            else { harmony.Patch(apply, prefix: new HarmonyMethod(typeof(KingdomProtection), nameof(ApplyByDecisionPrefix)) { priority = Priority.First }); resolved.Add("ApplyByKingdomDecision"); }
        }
        catch (System.Exception error)
        {
            // An exception ends the remaining lookups. Hooks already patched stay in place, and
            // the error text is added to the missing list in the log.
            missing.Add(error.GetType().Name + ": " + error.Message);
        }

        CoopBridge.Log(missing.Count == 0
            ? "Player kingdom protection: the hooks resolved (" + string.Join(", ", resolved) + ")."
            : "Player kingdom protection: some hooks did not resolve (" + string.Join("; ", missing) + "), " +
              "so Always lets those wars go ahead." + (resolved.Count > 0 ? " Resolved: " + string.Join(", ", resolved) + "." : ""));
    }

    /// <summary>
    /// Refreshes which kingdoms the players lead, every two seconds. The prefixes never
    /// ask the game directly; they read the last set built here.
    /// </summary>
    public static void Tick(float dt, System.Func<List<(Hero Hero, bool ExcludeMercenary)>> registered)
    {
        _sinceRefresh += dt;
        _sinceReport += dt;
        if (_sinceRefresh < 2f) return;
        _sinceRefresh = 0f;

        try
        {
            // Emptying the set makes Blocks return false at once, so turning the setting off takes
            // effect within one refresh.
            if (!_patched || Campaign.Current == null || ServerRules.Settings.KingdomProtection != KingdomProtectionMode.Always)
            {
                if (_playerKingdoms.Count > 0) _playerKingdoms = new HashSet<Kingdom>();
                return;
            }

            var players = registered();
            // Only each player's kingdom and whether their clan is in mercenary service are passed
            // on; a hero without a clan gives a null kingdom.
            _playerKingdoms = PlayerKingdoms.Build(players.Select(p =>
            {
                var clan = p.Hero?.Clan;
                return (clan?.Kingdom, clan?.IsUnderMercenaryService ?? false);
            }));
            _readFailed = false;

            // _sinceReport is reset only when a report is written. If nothing was stopped for a
            // while, the next stopped proposal is reported at the following refresh.
            if (_proposalsStopped > 0 && _sinceReport >= 60f)
            {
                CoopBridge.Log("Player kingdom protection: stopped " + _proposalsStopped +
                    " AI war proposal(s) against " + string.Join(", ", _playerKingdoms.Select(k => k.Name?.ToString())) + ".");
                _proposalsStopped = 0;
                _sinceReport = 0f;
            }
        }
        catch (System.Exception error)
        {
            _playerKingdoms = new HashSet<Kingdom>();
            if (!_readFailed) CoopBridge.Log("Player kingdom protection could not read the players, so AI wars go ahead until it can: " + error.GetType().Name + ": " + error.Message);
            _readFailed = true;
            // Delays the retry. The next Tick adds dt to -60, so the next read comes about 62
            // seconds later instead of 2.
            _sinceRefresh = -60f;
        }
    }

    private static bool Blocks(IFaction declarer, IFaction target, WarCause cause)
    {
        try
        {
            var mode = ServerRules.Settings.KingdomProtection;
            if (mode != KingdomProtectionMode.Always) return false;

            // Takes the reference once so both Contains checks use the same set, even if Tick
            // swaps it in between.
            var playerKingdoms = _playerKingdoms;
            if (playerKingdoms.Count == 0) return false;

            // A faction that is not a Kingdom, such as a lone clan, never counts as a player
            // kingdom.
            var declaringPlayerKingdom = declarer is Kingdom k1 && playerKingdoms.Contains(k1);
            var targetIsPlayerKingdom = target is Kingdom k2 && playerKingdoms.Contains(k2);

            return KingdomProtectionRule.Blocks(mode, cause, declaringPlayerKingdom, targetIsPlayerKingdom);
        }
        catch (System.Exception error)
        {
            if (!_checkFailed) CoopBridge.Log("Player kingdom protection: a check failed, so the war goes ahead: " + error.GetType().Name + ": " + error.Message);
            _checkFailed = true;
            return false;
        }
    }

    // ConsiderWar(Clan clan, Kingdom kingdom, IFaction faction) -> bool.
    private static bool ConsiderWarPrefix(object[] __args, ref bool __result)
    {
        var kingdom = __args.Length > 1 ? __args[1] as Kingdom : null;
        var faction = __args.Length > 2 ? __args[2] as IFaction : null;
        // A short or mistyped argument array leaves nulls, which count as not player kingdoms, so
        // the original method runs.
        if (!Blocks(kingdom, faction, WarCause.AiProposal)) return true;

        _proposalsStopped++;
        // Returning false skips the original method, and false as the result means no war is
        // proposed.
        __result = false;
        return false;
    }

    // GetRandomWarDecision(Clan clan) -> KingdomDecision.
    private static void RandomWarPostfix(ref KingdomDecision __result)
    {
        try
        {
            if (__result is DeclareWarDecision war && Blocks(war.Kingdom, war.FactionToDeclareWarOn, WarCause.AiProposal))
            {
                _proposalsStopped++;
                // A null result means no war decision is picked this time.
                __result = null;
            }
        }
        catch (System.Exception) { }
    }

    // ApplyByKingdomDecision(IFaction kingdom1, IFaction kingdom2), the last gate.
    private static bool ApplyByDecisionPrefix(object[] __args)
    {
        var declarer = __args.Length > 0 ? __args[0] as IFaction : null;
        var target = __args.Length > 1 ? __args[1] as IFaction : null;
        // Passes KingdomDecision as the cause rather than AiProposal, so the rule can treat this
        // final gate differently.
        if (!Blocks(declarer, target, WarCause.KingdomDecision)) return true;

        // Logging is wrapped so a failure while building the names cannot undo the block.
        // Returning false skips the war declaration.
        try { CoopBridge.Log("Player kingdom protection: kept " + declarer?.Name + " from declaring war on " + target?.Name + ", a player kingdom."); } catch (System.Exception) { }
        return false;
    }
}
