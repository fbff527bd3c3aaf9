using System.Collections;

namespace Evrilin.ServerRules;

/// <summary>
/// What the war rule decides without the game: when a player caught by a
/// player at war may not back out of a session, and what happens once that
/// session's count has run out.
/// </summary>
public static class PvpRule
{
    // Named once, because the option list and the clicked option are both
    // checked against it.
    public const string LeaveOption = "Leave";

    // AI2's words for an active trade and for a trade proposal.
    // Kept apart from everything so the whole decision runs without an AI2 there.
    public const string TradePhase = "TradeActive";
    /// <summary>
    /// Compared ordinally, so only this exact spelling of the proposal counts as a trade proposal.
    /// </summary>
    public const string TradeProposal = "Trade";

    /// <summary>
    /// Whether Leave has to come off the list: the rule is on, the players are
    /// at war and the session is one that is counted down.
    /// </summary>
    public static bool StripsLeave(bool ruleOn, bool atWar, string lastPhase, string proposal)
        => ruleOn && atWar && Timed(lastPhase, proposal);

    /// <summary>Whether handling this click has to hold back leaving, rather than answer it.</summary>
    public static bool BlocksLeave(bool ruleOn, bool atWar, string option, string lastPhase, string proposal)
        => StripsLeave(ruleOn, atWar, lastPhase, proposal)
            && string.Equals(option, LeaveOption, StringComparison.Ordinal);

    /// <summary>Whether leaving that was held back can be given back: the rule is off, or the war is over.</summary>
    public static bool GivesLeaveBack(bool ruleOn, bool atWarNow)
        => !ruleOn || !atWarNow;

    /// <summary>
    /// The options a caught player is left with, leaving taken out.
    /// </summary>
    public static List<object> WithoutLeave(IEnumerable options)
        => options.Cast<object>().Where(o => !string.Equals(o?.ToString(), LeaveOption, StringComparison.Ordinal)).ToList();

    /// <summary>
    /// Whether a session is counted down at all: not while a trade is active,
    /// and not for a trade proposal.
    /// </summary>
    public static bool Timed(string lastPhase, string proposal)
        => !string.Equals(lastPhase, TradePhase, StringComparison.Ordinal)
            && !string.Equals(proposal, TradeProposal, StringComparison.Ordinal);

    /// <summary>
    /// Whether the phase a session last changed to waits on the caught
    /// player's answer: a hostile demand, a proposal, or a response.
    /// </summary>
    public static bool CaughtPlayersTurn(string? lastPhase)
        => lastPhase is "HostileDemandPending"
            or "ProposalPending"
            or "WaitingForResponse";

    /// <summary>
    /// What has to be done to a session whose countdown has run out with no
    /// answer.
    /// </summary>
    public static PvpTimeout OnTimeout(
        bool hostileNow, string? lastPhase, string? proposal,
        bool timerOn, bool blockLeaveOn)
    {
        // A session this rule doesn't hold the count of never ran one out.
        if (!Timed(lastPhase, proposal))
        {
            // A trade in progress or a trade proposal is never ended by this rule, whatever the
            // settings.
            return PvpTimeout.None;
        }

        // A null phase counts as timed but is never the caught player's turn, so a session with no
        // phase change yet goes to the other player's branch below.
        if (CaughtPlayersTurn(lastPhase))
        {
            // With the response timer on, a caught player who did not answer
            // in time is called to battle while still at war, and goes free
            // otherwise.
            if (timerOn)
            {
                // War is read as it stands at timeout, so peace made during the count lets the
                // caught player go instead of fighting.
                return hostileNow ? PvpTimeout.Battle : PvpTimeout.Left;
            }

            // With the response timer off, the caught player's own silence never ends the session
            // here.
            return PvpTimeout.None;
        }

        // The other player did not act in time, so the caught player goes
        // free when the timer is on, or when leaving is blocked while at war.
        return timerOn || blockLeaveOn && hostileNow
            ? PvpTimeout.Left
            : PvpTimeout.None;
    }

    /// <summary>Says why, for the players' log.</summary>
    public static string LeaveBlockedMessage(bool timerOn, int seconds)
        => "The host turned off leaving when you're caught by a player at war." +
           $" If the other player does nothing for {PvpRulesSettings.Clamp(seconds).ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
           " seconds, you go free." +
           (timerOn ? " If you don't answer their demand in time, the battle starts." : "");
}
