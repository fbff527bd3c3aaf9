namespace Evrilin.ServerRules;

/// <summary>
/// One open session's state, read off the game on the game thread.
///
/// Phase and Proposal are AI2's own words for where the session has got to,
/// kept apart from everything, so the whole decision can run without an AI2 there.
/// </summary>
public readonly record struct PvpCountdownSession(
    string SessionId,

    // When the session last changed, which is when its count started.
    DateTime Changed,
    string? Phase,
    string? Proposal,
    // Peace has been made, so there is nothing to count down.
    bool PeaceMade = false
);

/// <summary>
/// One thing to send a window this round.
/// </summary>
public readonly record struct PvpCountdownStep(
    string SessionId,
    PvpCountdownRole Role,

    // When set, the count is taken away from that window.
    bool Stop,
    int SecondsLeft,
    // The player whose window this is sent to.
    object? Peer,

    // When the session last changed, as this count was decided on.
    DateTime Changed = default,

    // The host's limit in seconds at that time.
    int Limit = 0
);
