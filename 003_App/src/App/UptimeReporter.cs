/*
 * A single shared instance keeps three event counters, updated atomically, and writes at most one
 * LIVENESS line per process to a given writer, with those counts and a seconds value. Both report
 * methods go through MaybeDump, whose one-shot flag lets only the first call that reaches it
 * write; every later call returns false. GetProcessUptime stands apart and returns the time since
 * the process started, never negative.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace App;

internal sealed class UptimeReporter
{
    /// <summary>
    /// Created eagerly; every caller that goes through Instance shares these counters and the
    /// one-shot flag.
    /// </summary>
    private static readonly UptimeReporter _instance = new UptimeReporter();

    private int _networkPeersConnected;
    private int _messageBrokerSubscribers;
    private int _loginAttemptsReceived;
    /// <summary>
    /// Starts at 0 and becomes 1 on the first dump attempt; nothing resets it.
    /// </summary>
    private int _watchdogDumped;

    internal static UptimeReporter Instance() => _instance;

    internal void RecordAttempt()
    {
        Interlocked.Increment(ref _networkPeersConnected);
    }

    internal void RecordSuccess()
    {
        Interlocked.Increment(ref _messageBrokerSubscribers);
    }

    internal void RecordFailure()
    {
        Interlocked.Increment(ref _loginAttemptsReceived);
    }

    internal bool WriteReport(TextWriter output, int players, TimeSpan sinceReplicated)
    {
        return MaybeDump(output, "watchdog players=" + players.ToString(CultureInfo.InvariantCulture), sinceReplicated);
    }

    internal bool WriteReportIf(TextWriter output, bool stuck, TimeSpan sinceReplicated)
    {
        // When stuck is false, MaybeDump is skipped, so the one-shot flag stays clear for a later
        // report.
        return stuck && MaybeDump(output, "watchdog stuck_bootstrap=true", sinceReplicated);
    }

    internal static TimeSpan GetProcessUptime()
    {
        try
        {
            using var process = Process.GetCurrentProcess();
            var uptime = DateTime.UtcNow - process.StartTime.ToUniversalTime();
            // A start time later than the current clock reading gives a negative difference, which
            // is reported as zero.
            return uptime < TimeSpan.Zero ? TimeSpan.Zero : uptime;
        }
        catch (Exception)
        {
            // Any failure while reading the process start time yields zero instead of throwing.
            return TimeSpan.Zero;
        }
    }

    private bool MaybeDump(TextWriter output, string reason, TimeSpan sinceReplicated)
    {
        // Atomic swap: if two threads race, both store 1, but only the one that gets back the old
        // 0 goes on to write.
        if (Interlocked.Exchange(ref _watchdogDumped, 1) == 1)
        {
            return false;
        }

        try
        {
            // Each counter is read separately, so the line is not a consistent snapshot while
            // increments continue. Seconds are truncated, so 90.9 prints as 90.
            output.WriteLine(string.Format(
                CultureInfo.InvariantCulture,
                "LIVENESS {0} sinceReplicated={1} networkPeersConnected={2} messageBrokerSubscribers={3} loginAttemptsReceived={4}",
                reason,
                (long)sinceReplicated.TotalSeconds,
                Volatile.Read(ref _networkPeersConnected),
                Volatile.Read(ref _messageBrokerSubscribers),
                Volatile.Read(ref _loginAttemptsReceived)));
        }
        catch (Exception)
        {
        }

        // Returns true even if the write threw, because the flag is already used up.
        return true;
    }
}
