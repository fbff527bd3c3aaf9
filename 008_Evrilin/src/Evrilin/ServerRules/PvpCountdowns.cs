namespace Evrilin.ServerRules;

/// <summary>
/// Which seconds of an open session's own count to show, and in which
/// session's window. Sending them is left to the caller.
/// </summary>
public sealed class PvpCountdowns
{
    // What was last sent to each window, keyed by session and role, with the
    // moment that session last changed, the limit in force and the player it
    // was sent to, so the same count is not sent again.
    private readonly Dictionary<(string Session, PvpCountdownRole Role), (DateTime Changed, int Limit, object Peer)> _shown
        = new();

    // Only needs to be as many as there are sessions open at once; an
    // abandoned one leaves its entries behind, so when this is reached
    // everything is cleared.
    private const int MostShown = 500;

    public int Shown => _shown.Count;

    /// <summary>
    /// Whether a session shows a count at all: the response timer is on, it is
    /// the caught player's turn, and the session is one that is counted down.
    /// </summary>
    public static bool Shows(PvpRulesSettings settings, string? phase, string? proposal)
        => settings.ResponseTimer
            && PvpRule.CaughtPlayersTurn(phase)
            && PvpRule.Timed(phase, proposal);

    /// <summary>
    /// How many whole seconds of the session's count are left, rounded up,
    /// and 0 once it has run out.
    /// </summary>
    public static int SecondsLeft(DateTime changed, DateTime now, int seconds)
    {
        // For example, a clamped limit of 30 with 12.4 seconds gone leaves 17.6, which shows as
        // 18.
        var left = PvpRulesSettings.Clamp(seconds) - (now - changed).TotalSeconds;
        // Rounding up keeps the count at 1 or more until time has truly run out.
        return left <= 0 ? 0 : (int)Math.Ceiling(left);
    }

    /// <summary>
    /// What needs sending this round: a count for every window that shows one
    /// and has not been sent it yet, then a stop for every window that no
    /// longer shows one.
    /// </summary>
    public List<PvpCountdownStep> Plan(IEnumerable<PvpCountdownSession> open, PvpRulesSettings settings, DateTime now, Func<string, PvpCountdownRole, object?> peer)
    {
        var steps = new List<PvpCountdownStep>();
        // Every window that should show a count this round, whether sent now or earlier. Any
        // window missing from it gets a stop below.
        var counted = new HashSet<(string, PvpCountdownRole)>();

        foreach (var session in open)
        {
            if (string.IsNullOrEmpty(session.SessionId)
                || session.PeaceMade
                || !Shows(settings, session.Phase, session.Proposal))
            {
                continue;
            }

            var left = SecondsLeft(session.Changed, now, settings.Seconds);
            if (left <= 0)
            {
                continue;
            }

            foreach (var role in new[] { PvpCountdownRole.Caught, PvpCountdownRole.Attacker })
            {
                // Marked before the skip and the peer lookup, so a window already sent, or with no
                // player found, is not stopped.
                counted.Add((session.SessionId, role));

                // Sent again only when the session has changed since, or the
                // host has changed the limit.
                if (_shown.TryGetValue((session.SessionId, role), out var shown)
                    && shown.Changed == session.Changed
                    && shown.Limit == settings.Seconds)
                {
                    continue;
                }

                var who = peer(session.SessionId, role);
                // With no player found nothing is recorded, so the count is tried again next
                // round.
                if (who != null)
                {
                    // Only Sent records a count, so one never reported back is planned again next
                    // round.
                    steps.Add(new(session.SessionId, role, false, left, who, session.Changed, settings.Seconds));
                }
            }
        }

        // A window that showed a count and no longer should is told to stop.
        foreach (var stale in _shown.ToList())
        {
            if (!counted.Contains(stale.Key))
            {
                // The stop goes to the player last sent to, without looking the player up again.
                steps.Add(new(stale.Key.Session, stale.Key.Role, true, 0, stale.Value.Peer));
                // Forgotten here rather than in Sent, so a stop that fails to arrive is not
                // planned again.
                _shown.Remove(stale.Key);
            }
        }

        return steps;
    }

    /// <summary>Records that a count was sent, so the next round can tell there's nothing new to send.</summary>
    public void Sent(PvpCountdownStep step)
    {
        if (step.Stop)
        {
            return;
        }

        // After a clear, every window still counting is sent its count again next round.
        if (_shown.Count >= MostShown && !_shown.ContainsKey((step.SessionId, step.Role)))
        {
            _shown.Clear();
        }

        // Count steps from Plan always carry a player.
        _shown[(step.SessionId, step.Role)] = (step.Changed, step.Limit, step.Peer!);
    }
}
