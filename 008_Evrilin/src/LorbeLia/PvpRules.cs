namespace LorbeLia;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrilin.ServerRules;
using HarmonyLib;
using TaleWorlds.CampaignSystem.Party;

/// <summary>
/// PvP rules. Coop asks the other player for an answer before a player battle and lets that player
/// answer Leave. While the two parties are at war these rules take Leave out of the caught player's options
/// and ignore a Leave answer, and give Leave back once they make peace or the rule is turned off.<para>
/// The response to a prompt is timed too: when nobody answers within the configured time, the meeting is
/// ended in the players' place, either with Left or with the battle starting.
/// The hooks are resolved by name: if Coop is not installed or its handler has no method with the expected
/// shape they stay inactive and the log says which part is off.</para></summary>
internal static class PvpRules
{
    public const string HandlerType = "GameInterface.Services.MapEvents.PlayerPartyInteractions.PlayerPartyInteractionHandler";

    private static readonly PvpTimers Timers = new();

    private static readonly PvpCountdowns Countdowns = new();

    /// <summary>
    /// The volatile fields are written by the Harmony hooks and read on the tick.
    /// </summary>
    private static volatile object? _handler;

    private static volatile MethodInfo? _endSession;

    private static volatile MethodInfo? _responderState;

    private static volatile MethodInfo? _areHostile;

    private static volatile bool _blockActive;

    private static volatile bool _timerActive;

    private static float _sinceCheck;

    private static bool _noSessionsLogged;

    // The settings sync bridge (GarreVan.PvpCountdownServer) that puts a countdown on the
    // responder's screen and on the initiator's, and takes it down again. Bound lazily once the sync service has loaded.
    private static Func<object, string, int, int, bool>? _countdown;

    private static Func<object, string, bool>? _countdownStop;

    private static bool _countdownMissing;

    private static int _countdownErrors;

    public static void Patch(Harmony harmony)
    {
        var type = AccessTools.TypeByName(HandlerType);

        if (type is null)
        {
            CoopBridge.Log("PvP rules: Coop's PlayerPartyInteractionHandler was not found, so the PvP rules are off.");
            return;
        }

        var respond = Method(type, "HandleResponderOption", 2);
        var responderState = Method(type, "SendResponderState", 5);
        var initiatorState = Method(type, "SendInitiatorState", 5);
        var start = Method(type, "TryStartSession", 4);
        var end = Method(type, "EndSession", 3);
        var sessionsById = AccessTools.Field(type, "sessionsById");
        var sessionsByParty = AccessTools.Field(type, "sessionsByPartyId");

        // Coop's own hostility check between two parties, used to read the current war state. Optional: without it
        // the war state from the meeting's start is used.
        var areHostile = AccessTools.Method(type, "AreHostile");
        // Only a static bool method with two parameters is accepted, because StillAtWar invokes it
        // with a null target and two parties.
        _areHostile = areHostile is not null && areHostile.IsStatic && areHostile.GetParameters().Length == 2
                      && areHostile.ReturnType == typeof(bool)
            ? areHostile
            : null;

        if (_areHostile is null)
        {
            CoopBridge.Log("PvP rules: AreHostile did not resolve, so Leave follows the war state from the meeting's start and a timed out answer ends the meeting instead of starting a battle.");
        }

        if (respond is not null && responderState is not null)
        {
            harmony.Patch(respond, prefix: new(typeof(PvpRules), nameof(RespondPrefix)));
            // SendResponderState also gets a postfix from the timer, and the two hooks work
            // independently.
            harmony.Patch(responderState, prefix: new(typeof(PvpRules), nameof(ResponderStatePrefix)));
            _responderState = responderState;
            // EndSession is kept for block leaving too: GiveLeaveBack falls back to ending with
            // Left.
            _endSession = end;
            _blockActive = true;

            var shown = Method(type, "Handle_NetworkPlayerPartyInteractionShown", 1);

            // The postfix looks the session up in sessionsById, so it needs that field as well.
            if (shown is not null && sessionsById is not null)
            {
                harmony.Patch(shown, postfix: new(typeof(PvpRules), nameof(ShownPostfix)));
            }
            else
            {
                CoopBridge.Log("PvP rules: Handle_NetworkPlayerPartyInteractionShown did not resolve, so the caught player is told why only when Leave is refused.");
            }
        }
        else
        {
            CoopBridge.Log("PvP rules: HandleResponderOption or SendResponderState did not resolve, so Block leaving in player battles is off.");
        }

        // the response timer: every piece is resolved by name; nothing without all of them is patched. EndSession
        // is Coop's own route out of a meeting.
        if (start is not null && start.ReturnType == typeof(bool) && end is not null && sessionsById is not null
            && sessionsByParty is not null && responderState is not null && initiatorState is not null)
        {
            _endSession = end;
            harmony.Patch(start, postfix: new(typeof(PvpRules), nameof(StartPostfix)));
            harmony.Patch(responderState, postfix: new(typeof(PvpRules), nameof(StatePostfix)));
            harmony.Patch(initiatorState, postfix: new(typeof(PvpRules), nameof(StatePostfix)));
            harmony.Patch(end, postfix: new(typeof(PvpRules), nameof(EndPostfix)));
            _timerActive = true;
        }
        else
        {
            CoopBridge.Log("PvP rules: TryStartSession, EndSession, a state method, sessionsById or sessionsByPartyId did not resolve, so the response timer and the idle attacker release are off.");
        }

        if (_blockActive || _timerActive)
        {
            CoopBridge.Log("PvP rules: the hooks resolved (" + (_blockActive ? "block leaving" : "") + (_blockActive && _timerActive ? ", " : "") + (_timerActive ? "response timer" : "") + "). " + ServerRules.Pvp.Describe() + ".");
        }
    }

    // An instance method of the handler with the given name and parameter count, or null.
    private static MethodInfo? Method(Type type, string name, int parameters)
    {
        var method = AccessTools.Method(type, name);

        // A static method or a different parameter count resolves to null, so a changed Coop shape
        // leaves that hook inactive.
        return method is null || method.IsStatic || method.GetParameters().Length != parameters ? null : method;
    }

    /// <summary>
    /// A missing field or a value that is not a bool counts as not hostile.
    /// </summary>
    private static bool Hostile(object session) => session is not null && CoopBridge.Field(session, "IsHostile") is bool hostile && hostile;

    // The meeting started hostile and, when Coop's own check resolved, the two parties are still at war.
    private static bool AtWarNow(object session) => Hostile(session) && (_areHostile is null || StillAtWar(session));

    private static string? PhaseOf(object session) =>
        CoopBridge.Field(session, "SessionId") is string id ? Timers.PhaseOf(id) : null;

    // (object __instance, object[] __args) HandleResponderOption(session, tag)
    private static bool RespondPrefix(object __instance, object[] __args)
    {
        try
        {
            _handler = __instance;

            var session = __args.Length > 0 ? __args[0] : null;
            var tag = __args.Length > 1 ? __args[1]?.ToString() : null;

            if (session is null || !string.Equals(tag, "Leave", StringComparison.Ordinal))
            {
                return true;
            }

            var rules = ServerRules.Pvp;

            // AtWarNow is only evaluated while BlockLeave is on.
            if (!PvpRule.BlocksLeave(rules.BlockLeave, rules.BlockLeave && AtWarNow(session), tag, PhaseOf(session), CoopBridge.Field(session, "Proposal")?.ToString()))
            {
                return true;
            }

            var responder = CoopBridge.Field(session, "ResponderName")?.ToString();

            // Logging is rate limited per responder name, so repeated Leave presses don't flood
            // the log.
            if (ServerRules.RefusalLog.Allow("pvp:" + responder, DateTime.UtcNow))
            {
                CoopBridge.Log("PvP rules: ignored Leave from " + responder + " in an encounter with an enemy player.");
            }

            TellCaughtPlayer(__instance, session);
            // False skips Coop's handler: the Leave answer is dropped and the meeting stays open.
            return false;
        }
        catch (Exception)
        {
            // On any error Coop's own handling runs, so Leave goes through unchanged.
            return true;
        }
    }

    // (object __instance, object[] __args) SendResponderState(session, stateCode, proposalCode, options, predictedTime)
    // Leave is taken out of the options sent; the original call is kept so Leave can be sent again later.
    private static void ResponderStatePrefix(object __instance, object[] __args)
    {
        try
        {
            _handler = __instance;

            var session = __args.Length > 0 && __args[0] is not null ? CoopBridge.Field(__args[0], "SessionId") as string : null;

            // True is passed because BlockLeave has already been checked. Fewer than five
            // arguments means it is not the expected shape, so the call is left alone.
            if (!ServerRules.Pvp.BlockLeave || __args.Length < 5 || !PvpRule.StripsLeave(true, AtWarNow(__args[0]), __args[1]?.ToString(), __args[2]?.ToString()))
            {
                // Any stored call is cleared here, so an older call with Leave is never sent again
                // for a state in which nothing was stripped.
                Timers.LastOptions(session, null);
                return;
            }

            // The untouched arguments, Leave included, are copied before stripping so that
            // LeaveBack can later send this exact call again.
            var full = (object[])__args.Clone();
            var options = __args[3];
            var predicted = __args[4];

            __args[3] = Strip(__args[3]);
            __args[4] = Strip(__args[4]);
            // Strip hands back the same array when there was no Leave, so reference equality tells
            // whether anything was removed. Null clears the stored call instead of keeping one
            // with nothing to give back.
            Timers.LastOptions(session, options == __args[3] && predicted == __args[4] ? null : full);

            // The caught player is told only when Leave was actually removed from the options.
            if (options != __args[3])
            {
                TellCaughtPlayer(__instance, __args[0]);
            }
        }
        catch (Exception)
        {
        }
    }

    // One message, once per session, no matter how many times the option list changes.
    private static void TellCaughtPlayer(object handler, object session)
    {
        try
        {
            var network = CoopBridge.Field(handler, "network");
            var peer = CoopBridge.Field(session, "ResponderPeer");

            if (network is null || peer is null)
            {
                return;
            }

            var id = CoopBridge.Field(session, "SessionId") as string;
            var rules = ServerRules.Pvp;

            // TellOnce is keyed by session id. The text mentions the timer only when it is both
            // configured and hooked.
            Timers.TellOnce(id, () => CoopBridge.TellPeer(network, peer, "", PvpRule.LeaveBlockedMessage(rules.ResponseTimer && _timerActive, rules.Seconds)));
        }
        catch (Exception ex)
        {
            // Reflection wraps the thrown exception, so the inner exception's type is logged.
            CoopBridge.Log("PvP rules: could not tell the caught player why: " + (ex is System.Reflection.TargetInvocationException && ex.InnerException is not null ? ex.InnerException : ex).GetType().Name);
        }
    }

    // (object __instance, object[] __args) Handle_NetworkPlayerPartyInteractionShown(packet)
    // When the prompt is shown to the caught player and Leave is stripped, he is told why.
    private static void ShownPostfix(object __instance, object[] __args)
    {
        try
        {
            _handler = __instance;

            if (!ServerRules.Pvp.BlockLeave || __args.Length < 1 || __args[0] is null)
            {
                return;
            }

            var what = CoopBridge.Field(__args[0], "What");
            var id = what is null ? null : CoopBridge.Field(what, "SessionId") as string;

            if (id is null || CoopBridge.Field(__instance, "sessionsById") is not IDictionary sessions)
            {
                return;
            }

            var session = sessions[id];

            if (session is not null && PvpRule.StripsLeave(true, AtWarNow(session), PhaseOf(session), CoopBridge.Field(session, "Proposal")?.ToString()))
            {
                TellCaughtPlayer(__instance, session);
            }
        }
        catch (Exception)
        {
        }
    }

    // The copy is a new array with the same element type; a list without Leave comes back as the same array.
    private static object? Strip(object? options)
    {
        if (options is not Array source)
        {
            return options;
        }

        var elementType = source.GetType().GetElementType();
        var kept = PvpRule.WithoutLeave(source);

        if (kept.Count == source.Length)
        {
            return options;
        }

        var copy = Array.CreateInstance(elementType!, kept.Count);

        for (var i = 0; i < kept.Count; i++)
        {
            copy.SetValue(kept[i], i);
        }

        return copy;
    }

    // (object __instance, bool __result, object[] __args) TryStartSession(tag, proposal, predictedTime, configure)
    // The session Coop just opened is found through the attacker's party and its timer starts.
    private static void StartPostfix(object __instance, bool __result, object[] __args)
    {
        try
        {
            _handler = __instance;

            // False means Coop opened no session.
            if (!__result || __args.Length < 2 || __args[1] is null)
            {
                return;
            }

            // TryStartSession returns only a bool, so the new session id is read from
            // sessionsByPartyId using the attacker's party id.
            if (CoopBridge.Field(__args[1], "AttackerId") is string attackerId && CoopBridge.Field(__instance, "sessionsByPartyId") is IDictionary byParty
                && byParty[attackerId] is string id)
            {
                Timers.Started(id, DateTime.UtcNow);
            }
        }
        catch (Exception)
        {
        }
    }

    // (object __instance, object[] __args) SendResponderState(session, ...) and SendInitiatorState(session, ...)
    private static void StatePostfix(object __instance, object[] __args)
    {
        try
        {
            _handler = __instance;

            if (__args.Length < 2 || __args[0] is null)
            {
                return;
            }

            if (CoopBridge.Field(__args[0], "SessionId") is string id)
            {
                // Every state sent records the new state code and the time, for the timeout check.
                Timers.StateChanged(id, __args[1]?.ToString(), DateTime.UtcNow);
            }
        }
        catch (Exception)
        {
        }
    }

    // (object[] __args) EndSession(session, reason, activeMenu)
    private static void EndPostfix(object[] __args)
    {
        try
        {
            if (__args.Length > 0 && __args[0] is not null)
            {
                Timers.Ended(CoopBridge.Field(__args[0], "SessionId") as string);
            }
        }
        catch (Exception)
        {
        }
    }

    // Whether the session's two parties are still at war (Coop's own AreHostile).
    // The session carries party ids, not the parties; false when anything does not resolve.
    private static bool StillAtWar(object session)
    {
        try
        {
            var handler = _handler;
            var areHostile = _areHostile;

            if (handler is null || areHostile is null)
            {
                return false;
            }

            var initiator = CoopBridge.CoopObject<PartyBase>(handler, CoopBridge.Field(session, "InitiatorPartyId") as string ?? "");
            var responder = CoopBridge.CoopObject<PartyBase>(handler, CoopBridge.Field(session, "ResponderPartyId") as string ?? "");

            // The method is static, so it is invoked with a null target.
            return initiator is not null && responder is not null && areHostile.Invoke(null, [initiator, responder]) is bool hostile && hostile;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // (float dt), from the dedicated UI update
    public static void Tick(float dt)
    {
        // Checks run at most once per accumulated second. The counter is reset to zero, so any
        // fraction over the second is dropped.
        _sinceCheck += dt;

        if (_sinceCheck < 1f)
        {
            return;
        }

        _sinceCheck = 0f;

        var rules = ServerRules.Pvp;

        // When a rule has just been turned on, the open meetings are stamped again with the
        // current time.
        if (Timers.RuleTurnedOn(rules.BlockLeave, rules.ResponseTimer))
        {
            Timers.Restamp(DateTime.UtcNow);
        }

        // _handler is set only by the patched hooks, so nothing can be done before one of them has
        // run.
        if (_handler is null)
        {
            return;
        }

        try
        {
            if (_blockActive)
            {
                LeaveBack();
            }
        }
        catch (Exception ex)
        {
            CoopBridge.Log("PvP rules: giving Leave back failed: " + ex.GetType().Name + ": " + ex.Message);
        }

        if (!_timerActive || _endSession is null)
        {
            return;
        }

        try
        {
            EndExpired();
        }
        catch (Exception ex)
        {
            CoopBridge.Log("PvP rules: the response timer check failed: " + ex.GetType().Name + ": " + ex.Message);
        }

        try
        {
            SendCountdowns();
        }
        catch (Exception ex)
        {
            CoopBridge.Log("PvP rules: the countdown failed: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    // Bind the countdown send to the settings sync service's static methods as typed delegates.
    private static bool BindCountdown()
    {
        if (_countdown is not null && _countdownStop is not null)
        {
            return true;
        }

        // Once missing, binding is never tried again.
        if (_countdownMissing)
        {
            return false;
        }

        var sync = ToolsSubModule.SettingsSync;

        // Still loading (or the sync service is not installed): retry on a later tick.
        if (sync is null || !sync.Running)
        {
            return false;
        }

        try
        {
            _countdown = sync.Entry("GarreVan.PvpCountdownServer", "Countdown")?.CreateDelegate(typeof(Func<object, string, int, int, bool>)) as Func<object, string, int, int, bool>;
            _countdownStop = sync.Entry("GarreVan.PvpCountdownServer", "Stop")?.CreateDelegate(typeof(Func<object, string, bool>)) as Func<object, string, bool>;
        }
        catch (Exception)
        {
            // A delegate whose signature does not match throws, and that marks the countdown as
            // missing below.
            _countdown = null;
        }

        if (_countdown is not null && _countdownStop is not null)
        {
            return true;
        }

        _countdownMissing = true;
        CoopBridge.Log("PvP rules: the settings sync has no PvP countdown, so players see no countdown; the response timer still runs.");
        return false;
    }

    // A snapshot of one session for the countdown decisions (PvpCountdowns), with Shows already asked once
    // for the session's phase and proposal.
    private static PvpCountdownSession Counted(object session, string id, DateTime changed, string phase, PvpRulesSettings settings)
    {
        var proposal = session is null ? null : CoopBridge.Field(session, "Proposal")?.ToString();
        var shows = session is not null && PvpCountdowns.Shows(settings, phase, proposal) && Hostile(session)
                    && !AtWarNow(session);

        return new(id, changed, phase, proposal, shows);
    }

    // Decide which sessions carry a countdown now and tell the sync service: the sends and the take-downs
    // (PvpCountdowns.Plan). A send that throws is skipped, and only the first five errors are logged.
    private static void SendCountdowns()
    {
        var settings = ServerRules.Pvp;

        // With the timer off, this goes on only while countdowns are still shown, so Plan can take
        // them down.
        if (!settings.ResponseTimer && Countdowns.Shown == 0)
        {
            return;
        }

        if (!BindCountdown())
        {
            return;
        }

        if (CoopBridge.Field(_handler, "sessionsById") is not IDictionary sessions)
        {
            return;
        }

        var now = DateTime.UtcNow;
        // A session that Coop has already removed gives a null session to Counted, which then
        // shows nothing for it.
        var open = Timers.Open().Select(s => Counted(sessions[s.Session], s.Session, s.Changed, s.Phase, settings)).ToList();

        foreach (var step in Countdowns.Plan(open, settings, now, (id, role) =>
            sessions[id] is { } session ? CoopBridge.Field(session, role == PvpCountdownRole.Caught ? "ResponderPeer" : "InitiatorPeer") : null))
        {
            try
            {
                if (step.Stop)
                {
                    // Take-downs are not recorded through Sent.
                    _countdownStop!.Invoke(step.Peer, step.SessionId);
                    continue;
                }

                // A send counts only when the bridge returns true; a false return is not recorded
                // as sent.
                if (_countdown!.Invoke(step.Peer, step.SessionId, step.SecondsLeft, (int)step.Role))
                {
                    Countdowns.Sent(step);
                }
            }
            catch (Exception ex)
            {
                var inner = ex is System.Reflection.TargetInvocationException && ex.InnerException is not null ? ex.InnerException : ex;
                // The counter is never reset, so after five failures nothing more is logged for
                // the rest of the process.
                if (++_countdownErrors <= 5)
                {
                    CoopBridge.Log("PvP rules: sending a countdown failed: " + inner.GetType().Name + ": " + inner.Message + (_countdownErrors == 5 ? ". Further errors are not logged." : ""));
                }
            }
        }
    }

    // Put Leave back where the responder had it stripped and the rule no longer applies (peace, or block
    // leaving turned off). A failed attempt is retried on a later tick.
    private static void LeaveBack()
    {
        var rules = ServerRules.Pvp;
        var blocking = rules.BlockLeave;

        if (blocking && Timers.StrippedCount == 0)
        {
            return;
        }

        if (CoopBridge.Field(_handler, "sessionsById") is not IDictionary sessions)
        {
            if (!_noSessionsLogged)
            {
                CoopBridge.Log("PvP rules: Coop's sessionsById did not resolve, so Leave can't be given back to caught players.");
            }

            // Logged only once, however many ticks fail.
            _noSessionsLogged = true;
            return;
        }

        // A session gone from the dictionary reaches AtWarNow as null, reads as not at war, and is
        // then dropped by GiveLeaveBack.
        foreach (var (id, call) in Timers.TakeStripped(id => PvpRule.GivesLeaveBack(blocking, AtWarNow(sessions[id]))))
        {
            bool gaveBack;

            try
            {
                gaveBack = GiveLeaveBack(sessions, id, call, blocking ? "the two made peace" : "block leaving is off");
            }
            catch (Exception ex)
            {
                CoopBridge.Log("PvP rules: giving Leave back failed for one encounter: " + ex.GetType().Name + ": " + ex.Message);
                gaveBack = false;
            }

            // RetryStripped refuses after five attempts for the same meeting, and from then on
            // nothing more is tried.
            if (!gaveBack && !Timers.RetryStripped(id, call))
            {
                CoopBridge.Log("PvP rules: gave up giving Leave back after 5 tries, so a caught player has no Leave until the meeting changes.");
            }
        }
    }

    // The caught player's original options are sent again, with Leave. When that send throws, the meeting
    // is ended with Left instead, so neither player is left waiting for an answer that never comes.
    private static bool GiveLeaveBack(IDictionary sessions, string id, object?[] call, string why)
    {
        // The non-generic indexer gives null for a missing key, so a meeting that is already gone
        // counts as done and its record is dropped.
        if (sessions[id] is not { } session)
        {
            return true;
        }

        // Five is SendResponderState's parameter count; a stored call of any other length cannot
        // be sent again.
        if (_responderState is { } state && call.Length == 5)
        {
            var resent = false;

            try
            {
                // The stored call holds the session object from when Leave was stripped; it is
                // replaced with the one Coop holds now.
                call[0] = session;
                state.Invoke(_handler, call);
                resent = true;
            }
            catch (Exception ex)
            {
                var inner = ex is System.Reflection.TargetInvocationException && ex.InnerException is not null ? ex.InnerException : ex;
                CoopBridge.Log("PvP rules: could not send the options with Leave again: " + inner.GetType().Name + ".");
            }

            if (resent)
            {
                CoopBridge.Log("PvP rules: " + why + ", so " + CoopBridge.Field(session, "ResponderName")?.ToString() + " has Leave again.");
                return true;
            }
        }

        // Ending with Left is Coop's own route out.
        if (_endSession is not { } end)
        {
            return false;
        }

        try
        {
            // The outcome enum is read from EndSession's second parameter, so its type is never
            // referenced directly. Enum.Parse throws when there is no "Left" member, and that
            // lands in the catch below.
            end.Invoke(_handler, [session, Enum.Parse(end.GetParameters()[1].ParameterType, "Left"), null]);
        }
        catch (Exception ex)
        {
            var inner = ex is System.Reflection.TargetInvocationException && ex.InnerException is not null ? ex.InnerException : ex;
            CoopBridge.Log("PvP rules: could not end an encounter that had no Leave: " + inner.GetType().Name + ": " + inner.Message);
            return false;
        }

        // EndPostfix is only installed with the response timer, so with only block leaving active
        // the record is cleared here.
        Timers.Ended(id);
        CoopBridge.Log("PvP rules: " + why + ", so the encounter between " + CoopBridge.Field(session, "InitiatorName")?.ToString() + " and " + CoopBridge.Field(session, "ResponderName")?.ToString() + " ends.");
        return true;
    }

    // End every open session whose turn has waited longer than the configured time with nobody answering,
    // either with Left or by starting the battle, as PvpRule.OnTimeout decides.
    private static void EndExpired()
    {
        var current = CoopBridge.Field(_handler, "sessionsById");

        if (current is not IDictionary sessions)
        {
            return;
        }

        // Sessions that are gone from Coop's dictionary need no record.
        Timers.Prune(id => sessions.Contains(id));

        var rules = ServerRules.Pvp;

        if (!rules.ResponseTimer && !rules.BlockLeave)
        {
            return;
        }

        foreach (var (id, phase) in Timers.Expired(DateTime.UtcNow, rules.Seconds))
        {
            if (sessions[id] is not { } session)
            {
                continue;
            }

            var reason = CoopBridge.Field(session, "Proposal")?.ToString();

            var timeout = PvpRule.OnTimeout(
                Hostile(session) && (!PvpRule.CaughtPlayersTurn(phase) || StillAtWar(session)), phase, reason, rules.ResponseTimer, rules.BlockLeave);

            if (timeout == PvpTimeout.None)
            {
                continue;
            }

            // The record is dropped before EndSession is called, so an EndSession that throws is
            // not retried on later ticks.
            Timers.Ended(id);

            try
            {
                // HostileDemandAccepted is the outcome that starts the battle.
                var outcome = Enum.Parse(_endSession!.GetParameters()[1].ParameterType, timeout == PvpTimeout.Battle ? "HostileDemandAccepted" : "Left");
                CoopBridge.Log("PvP rules: " + (PvpRule.CaughtPlayersTurn(phase) ? "the caught player" : "the attacker") + " did nothing for " + rules.Seconds + " seconds between " + CoopBridge.Field(session, "InitiatorName")?.ToString() + " and " + CoopBridge.Field(session, "ResponderName")?.ToString() + (timeout == PvpTimeout.Battle ? ", so the battle starts." : ", so the encounter ends."));
                _endSession.Invoke(_handler, [session, outcome, null]);
            }
            catch (Exception ex)
            {
                var inner = ex is System.Reflection.TargetInvocationException && ex.InnerException is not null ? ex.InnerException : ex;
                CoopBridge.Log("PvP rules: could not end a timed out encounter: " + inner.GetType().Name + ": " + inner.Message);
            }
        }
    }
}
