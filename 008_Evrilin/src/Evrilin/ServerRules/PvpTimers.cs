namespace Evrilin.ServerRules;

/// <summary>
/// When each AI2 session last changed, so the war rule can tell one that has
/// run out of time from one that has only just been asked.
/// </summary>
public sealed class PvpTimers
{
    /// <summary>
    /// Phase stays null from Started until the first StateChanged, and PhaseOf also gives null for
    /// an unknown session, so the two look alike to callers.
    /// </summary>
    private readonly Dictionary<string, (DateTime Changed, string? Phase)> _sessions
        = new(StringComparer.Ordinal);

    /// <summary>
    /// One lock guards every collection and both remembered settings. Caller code (which,
    /// stillOpen, send) always runs with it released.
    /// </summary>
    private readonly object _gate = new();

    // The sessions whose player has been told, and the calls whose option
    // lists Leave was taken off, each keyed by session.
    private readonly HashSet<string> _told = new(StringComparer.Ordinal);
    private readonly Dictionary<string, object[]> _stripped = new(StringComparer.Ordinal);
    /// <summary>
    /// Reset whenever a fresh strip is recorded, so the retry limit counts one redraw fight at a
    /// time.
    /// </summary>
    private readonly Dictionary<string, int> _leaveBackTries = new(StringComparer.Ordinal);
    /// <summary>
    /// Both start false, so the first RuleTurnedOn call with either setting on reports it as turned
    /// on.
    /// </summary>
    private bool _lastBlockLeave;
    private bool _lastResponseTimer;

    // Never more sessions tracked than this, so that an AI2 session the game
    // never reports as over cannot grow the set. When it is reached, the set
    // is cleared.
    private const int MostTracked = 500;

    // How many times leaving is put back only to be taken off again by the
    // trade screen's own redraw, before holding it is given up on.
    public const int LeaveBackTries = 5;

    public int Count
    {
        get { lock (_gate) return _sessions.Count; }
    }

    /// <summary>A session has been opened, and its clock starts now.</summary>
    public void Started(string? sessionId, DateTime now)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        lock (_gate)
        {
            // An id already held is overwritten, not counted. Only a new id beyond the cap clears,
            // and that drops every clock, not just the oldest.
            if (_sessions.Count >= MostTracked && !_sessions.ContainsKey(sessionId))
            {
                _sessions.Clear();
            }

            // Starting an id already held resets its clock and forgets its phase.
            _sessions[sessionId] = (now, null);
        }
    }

    /// <summary>
    /// A session has moved to another phase, so its clock starts again from now.
    /// </summary>
    public void StateChanged(string? sessionId, string? phase, DateTime now)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        // A session this rule wasn't holding the count of isn't started here.
        lock (_gate)
        {
            // A session lost when the set was cleared at the cap stays untimed until it is Started
            // again.
            if (_sessions.ContainsKey(sessionId))
            {
                _sessions[sessionId] = (now, phase);
            }
        }
    }

    /// <summary>A session is over, and its clock and any notes with it are not kept.</summary>
    public void Ended(string? sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        lock (_gate)
        {
            // All four notes go together, so a reused id starts with no clock, no notice, no held
            // call and no retry count.
            _sessions.Remove(sessionId);
            _told.Remove(sessionId);
            _stripped.Remove(sessionId);
            _leaveBackTries.Remove(sessionId);
        }
    }

    /// <summary>
    /// Remembers the call whose option list Leave was taken off for this
    /// session, or forgets it when there is none.
    /// </summary>
    public void LastOptions(string? sessionId, object[]? strippedCall)
    {
        if (string.IsNullOrEmpty(sessionId)) return;

        lock (_gate)
        {
            if (strippedCall == null)
            {
                _stripped.Remove(sessionId);
                return;
            }

            if (_stripped.Count >= MostTracked && !_stripped.ContainsKey(sessionId))
            {
                _stripped.Clear();
            }

            _stripped[sessionId] = strippedCall;
            // A fresh strip gives this session its full run of retries again.
            _leaveBackTries.Remove(sessionId);
        }
    }

    public int StrippedCount
    {
        get { lock (_gate) return _stripped.Count; }
    }

    /// <summary>
    /// Takes every session this is holding back leaving for, which is when the
    /// rule has just been switched off.
    /// </summary>
    public List<(string Session, object[] Call)> TakeStripped()
    {
        lock (_gate)
        {
            // Copied before clearing, so the caller gets the calls even though nothing is held
            // afterwards.
            var taken = _stripped
                .Select(s => (s.Key, s.Value))
                .ToList();
            _stripped.Clear();
            return taken;
        }
    }

    /// <summary>
    /// Takes only those sessions holding leaving back that <paramref name="which"/>
    /// picks, leaving the others held.
    /// </summary>
    public List<(string Session, object[] Call)> TakeStripped(Func<string, bool> which)
    {
        List<string> names;
        lock (_gate)
        {
            names = _stripped.Keys.ToList();
        }

        // The predicate is asked outside the lock.
        var chosen = names.Where(which).ToList();

        var taken = new List<(string Session, object[] Call)>();
        lock (_gate)
        {
            // Between the two locks a session may have been taken or replaced. Only those still
            // held are taken, each with the call held now.
            foreach (var session in chosen)
            {
                if (_stripped.TryGetValue(session, out var call))
                {
                    _stripped.Remove(session);
                    taken.Add((session, call));
                }
            }
        }

        return taken;
    }

    /// <summary>
    /// Holds leaving back from the trade screen's own redraw, which came after
    /// the one that took it off. False once this has already been tried enough
    /// times: the redraw then won, and that session is simply not covered.
    /// </summary>
    public bool RetryStripped(string? sessionId, object[] call)
    {
        if (string.IsNullOrEmpty(sessionId)) return false;

        lock (_gate)
        {
            // Already being held back: nothing to retry.
            if (_stripped.ContainsKey(sessionId)) return true;

            _leaveBackTries.TryGetValue(sessionId, out var tried);
            // With LeaveBackTries at 5, tries 1 to 4 succeed and the fifth returns false. That
            // makes four retries at most after each strip.
            if (tried + 1 >= LeaveBackTries)
            {
                _leaveBackTries.Remove(sessionId);
                return false;
            }

            _leaveBackTries[sessionId] = tried + 1;
            // Held again, so TakeStripped will hand this call back like any other.
            _stripped[sessionId] = call;
            return true;
        }
    }

    /// <summary>Forgets that this session's player was told, so they can be told again.</summary>
    public void ForgetNotice(string? sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        lock (_gate)
        {
            _told.Remove(sessionId);
        }
    }

    /// <summary>
    /// Drops every note about a session that is no longer open.
    /// </summary>
    public void Prune(Func<string, bool> stillOpen)
    {
        List<string> held;
        lock (_gate)
        {
            // Notes and held calls are listed too, so any left behind after the clocks were
            // cleared at the cap are still pruned.
            held = _sessions.Keys
                .Concat(_told)
                .Concat(_stripped.Keys)
                .Distinct()
                .ToList();
        }

        foreach (var session in held)
        {
            if (!stillOpen(session))
            {
                // Ended takes the lock again for each session. stillOpen runs unlocked, so it may
                // call back into this class.
                Ended(session);
            }
        }
    }

    /// <summary>
    /// Whether this is the first time this session has been noted: always for a
    /// session never heard of, and again after its notice was forgotten.
    /// </summary>
    public bool FirstNotice(string? sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return false;
        }

        lock (_gate)
        {
            if (_told.Count >= MostTracked && !_told.Contains(sessionId))
            {
                _told.Clear();
            }

            // Add is false for an id already told, so each session is told only once until its
            // notice is forgotten.
            return _told.Add(sessionId);
        }
    }

    /// <summary>
    /// Runs <paramref name="send"/> once for this session. If it fails, the
    /// notice is forgotten so it can be sent again. False when there is nothing
    /// new to say.
    /// </summary>
    public bool TellOnce(string? sessionId, Action send)
    {
        if (!FirstNotice(sessionId))
        {
            return false;
        }

        try
        {
            send();
        }
        catch
        {
            // The session is marked untold again, and the exception still reaches the caller.
            ForgetNotice(sessionId);
            throw;
        }

        return true;
    }

    /// <summary>
    /// Puts every session's clock back to now, for when the rule is switched
    /// on again, so that time run before does not count against a session.
    /// </summary>
    public void Restamp(DateTime now)
    {
        lock (_gate)
        {
            foreach (var session in _sessions.Keys.ToList())
            {
                // Only the time is reset. The phase is kept so the timeout still knows whose turn
                // it is.
                _sessions[session] = (now, _sessions[session].Phase);
            }
        }
    }

    /// <summary>
    /// Whether the host has turned either of these settings on since the last call.
    /// </summary>
    public bool RuleTurnedOn(bool blockLeave, bool responseTimer)
    {
        lock (_gate)
        {
            // Only a change from off to on counts. Each call replaces the remembered settings, so
            // one change is reported once.
            var turnedOn = blockLeave && !_lastBlockLeave
                || responseTimer && !_lastResponseTimer;
            _lastBlockLeave = blockLeave;
            _lastResponseTimer = responseTimer;
            return turnedOn;
        }
    }

    /// <summary>The phase this session last changed to, or none for a session not held.</summary>
    public string? PhaseOf(string? sessionId)
    {
        lock (_gate)
        {
            return string.IsNullOrEmpty(sessionId) ? null : _sessions.TryGetValue(sessionId, out var s) ? s.Phase : null;
        }
    }

    /// <summary>The sessions that have run at least <paramref name="seconds"/> without a change.</summary>
    public List<(string Session, string? Phase)> Expired(DateTime now, int seconds)
    {
        var limit = TimeSpan.FromSeconds(PvpRulesSettings.Clamp(seconds));
        lock (_gate)
        {
            // At exactly the limit a session counts as expired. Nothing is removed, so it is
            // returned on every call until it changes or ends.
            return _sessions.Where(s => now - s.Value.Changed >= limit)
                .Select(s => (s.Key, s.Value.Phase))
                .ToList();
        }
    }

    /// <summary>Every session being held, and what it last changed to and when.</summary>
    public List<(string Session, DateTime Changed, string? Phase)> Open()
    {
        lock (_gate)
        {
            return _sessions
                .Select(s => (s.Key, s.Value.Changed, s.Value.Phase))
                .ToList();
        }
    }
}
