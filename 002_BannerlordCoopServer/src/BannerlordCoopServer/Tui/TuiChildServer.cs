using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace BannerlordCoopServer.Tui
{
    /// <summary>
    /// Owns the engine child process. The child's output does not go straight
    /// to the console: every line is handed to LineReceived and written to the
    /// session log file. Stdout lines starting with @DS@ are control messages.
    /// The main loop is driven from a background thread.
    ///
    /// Stop sequence, decided by the operator:
    ///   RequestStop()  sends 'stop' - the engine cleans up and exits on its own.
    ///   ForceKill      kills the process.
    ///   requesting twice kills immediately.
    /// A watchdog also kills a 'stop' that is ignored longer than 30 seconds.
    /// </summary>
    internal sealed class ChildServer
    {
        /// <summary>
        /// Watchdog limit: a 'stop' that has not ended the engine within 30 s is followed by a
        /// kill.
        /// </summary>
        private const int StopKillAfterMs = 30_000;

        private readonly object _stdinLock = new object();
        private readonly ProcessStartInfo _psi;
        private readonly LogFile _logFile;
        private Process _process;
        private readonly List<Thread> _readers = new List<Thread>();
        private long _lastResyncTicks;
        /// <summary>
        /// Counts RequestStop calls: the first is graceful, every later one kills.
        /// </summary>
        private int _stopRequests;

        /// <summary>(line, isStdErr) - called from the reader threads.</summary>
        public event Action<string, bool> LineReceived;

        /// <summary>Fires on each player event with the current live list.</summary>
        public event Action<List<PlayerInfo>> PlayersChanged;

        /// <summary>Fires on each state report of the child.</summary>
        public event Action<string, string, string, bool> StateChanged;

        /// <summary>Fires when the child advertises its command names.</summary>
        public event Action<List<string>, List<string>> CommandsAdvertised;

        /// <summary>Fires once, with the child's exit code, when the process has exited.</summary>
        public event Action<int> Exited;

        public bool StopRequested => Volatile.Read(ref _stopRequests) > 0;
        public bool HasExited
        {
            get
            {
                // An unstarted process, or a failing HasExited query, counts as exited.
                try { return _process == null || _process.HasExited; }
                catch { return true; }
            }
        }

        public int ExitCode
        {
            get
            {
                // Returns 0 while running, before Start or on error, so 0 alone does not prove a
                // clean exit.
                try { return _process != null && _process.HasExited ? _process.ExitCode : 0; }
                catch { return 0; }
            }
        }

        public ChildServer(ProcessStartInfo psi, LogFile logFile)
        {
            _psi = psi;
            _logFile = logFile;
        }

        public void Start()
        {
            _process = Process.Start(_psi);
            // Hands the child to Program.TryKill when the launcher process itself exits.
            AppDomain.CurrentDomain.ProcessExit += (_, __) => Program.TryKill(_process);
            // Each pipe gets its own reader thread; leaving one unread could fill its buffer and
            // stall the child.
            StartReader(_process.StandardOutput, isStdErr: false);
            StartReader(_process.StandardError, isStdErr: true);
            // Exited fires on this background thread, and reader threads may still be draining
            // output; callers use WaitForOutput for that.
            new Thread(() =>
            {
                try { _process.WaitForExit(); } catch { }
                try { Exited?.Invoke(ExitCode); } catch { }
            }) { IsBackground = true, Name = "DS child exit waiter" }.Start();
        }

        private void StartReader(StreamReader stream, bool isStdErr)
        {
            var reader = new Thread(() =>
            {
                try
                {
                    string line;
                    // One cutter per stream, so a controller id left open on stdout is never cut
                    // from the start of a stderr line.
                    var session = new SessionLogLine();
                    while ((line = stream.ReadLine()) != null)
                    {
                        // The file receives every line, control messages included, with only cid
                        // values removed.
                        _logFile?.WriteLine(session.ForLog(line));
                        // Only stdout is structured; a line mentioning @DS@ mid-text is
                        // an engine log line and stays a plain log line.
                        if (!isStdErr && line.StartsWith("@DS@", StringComparison.Ordinal))
                        {
                            // Drops the 4-character prefix; the rest must be one JSON object.
                            HandleControl(line.Substring(4));
                        }
                        else
                        {
                            LineReceived?.Invoke(line, isStdErr);
                            // A control message glued behind other output was not
                            // handled: ask for a fresh snapshot.
                            if (!isStdErr && line.IndexOf("@DS@", StringComparison.Ordinal) > 0)
                            {
                                RequestResync();
                            }
                        }
                    }
                }
                catch { /* process ended */ }
            }) { IsBackground = true, Name = isStdErr ? "DS child stderr" : "DS child stdout" };
            // Filled only in Start; WaitForOutput iterates it afterwards.
            _readers.Add(reader);
            reader.Start();
        }

        /// <summary>Waits briefly for both pipes to drain after process exit.</summary>
        public void WaitForOutput(int timeoutMs)
        {
            var sw = Stopwatch.StartNew();
            foreach (var r in _readers)
            {
                // The threads share one budget: if the first Join takes 2200 of 3000 ms, the
                // second gets 800.
                r.Join(Math.Max(0, timeoutMs - (int)sw.ElapsedMilliseconds));
            }
        }

        private void HandleControl(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                // Unknown "ev" values are ignored; a missing "ev" throws and is handled as a
                // malformed message.
                switch (root.GetProperty("ev").GetString())
                {
                    case "players":
                        var list = new List<PlayerInfo>();
                        foreach (var p in root.GetProperty("list").EnumerateArray())
                        {
                            // Missing fields become -1 or null; an id that is not an Int32 throws,
                            // and the whole message counts as malformed.
                            list.Add(new PlayerInfo
                            {
                                Id = p.TryGetProperty("id", out var id) ? id.GetInt32() : -1,
                                Name = p.TryGetProperty("name", out var n) ? n.GetString() : null,
                                State = p.TryGetProperty("state", out var st) ? st.GetString() : null,
                                Addr = p.TryGetProperty("addr", out var ad) ? ad.GetString() : null,
                            });
                        }
                        PlayersChanged?.Invoke(list);
                        break;
                    case "state":
                        StateChanged?.Invoke(
                            root.TryGetProperty("phase", out var phase) ? phase.GetString() : null,
                            root.TryGetProperty("save", out var save) ? save.GetString() : null,
                            root.TryGetProperty("detail", out var detail) ? detail.GetString() : null,
                            root.TryGetProperty("pw", out var pw) && pw.ValueKind == JsonValueKind.True);
                        break;
                    case "commands":
                        CommandsAdvertised?.Invoke(
                            ReadStringArray(root, "builtin"),
                            ReadStringArray(root, "game"));
                        break;
                }
            }
            catch
            {
                // The prefix is restored so the operator sees the raw text, and a snapshot is
                // requested because the player or state view may now be stale.
                LineReceived?.Invoke("@DS@" + json, false);
                RequestResync();
            }
        }

        private static List<string> ReadStringArray(JsonElement root, string property)
        {
            var values = new List<string>();
            if (root.TryGetProperty(property, out var array) &&
                array.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in array.EnumerateArray())
                {
                    // A non-string item throws here, so the whole commands message fails; null and
                    // empty names are dropped.
                    var value = item.GetString();
                    if (!string.IsNullOrEmpty(value)) values.Add(value);
                }
            }
            return values;
        }

        /// <summary>Asks the engine for a fresh player snapshot, at most every 3 s.</summary>
        public void RequestResync()
        {
            var now = DateTime.UtcNow.Ticks;
            var last = Interlocked.Read(ref _lastResyncTicks);
            // Throttle: 3 s is 30,000,000 ticks.
            if (now - last < TimeSpan.FromSeconds(3).Ticks) return;
            // Both reader threads can get here; only the caller whose compare-exchange wins sends
            // @sync.
            if (Interlocked.CompareExchange(ref _lastResyncTicks, now, last) == last)
            {
                SendCommand("@sync");
            }
        }

        /// <summary>
        /// Writes a line to the child's stdin. NEVER call this from the UI thread:
        /// if the child stalls, the pipe buffer fills and this blocks.
        /// </summary>
        public bool SendCommand(string line)
        {
            try
            {
                // Serialises writers so a resync and an operator command never interleave on
                // stdin.
                lock (_stdinLock)
                {
                    _process.StandardInput.WriteLine(line);
                    _process.StandardInput.Flush();
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// First request: graceful stop with a watchdog.
        /// Any repeat: kill the process now.
        /// </summary>
        public void RequestStop()
        {
            // The increment comes before the exit check, so StopRequested is true even when the
            // engine had already exited.
            int n = Interlocked.Increment(ref _stopRequests);
            if (HasExited) return;

            if (n > 1)
            {
                Program.TryKill(_process);
                return;
            }

            // This writes to stdin synchronously, so the blocking rule of SendCommand applies to
            // RequestStop's callers too.
            SendCommand("stop");
            new Thread(() =>
            {
                try
                {
                    if (!_process.WaitForExit(StopKillAfterMs))
                    {
                        Program.TryKill(_process);
                    }
                }
                catch { }
            }) { IsBackground = true, Name = "DS stop watchdog" }.Start();
        }

        public void ForceKill() => Program.TryKill(_process);
    }

    /// <summary>
    /// Removes controller ids ("cid" values) from lines before they reach the
    /// session log file. An id whose line ended before its closing quote is
    /// remembered, and the rest of it is cut from the start of the next line.
    /// </summary>
    internal sealed class SessionLogLine
    {
        /// <summary>
        /// Removes an optional leading comma, the "cid" key and its value, including escaped pairs.
        /// The value ends at its closing quote, before a line break or at end of input. Example:
        /// {"id":3,"cid":"ab\"c"} becomes {"id":3}.
        /// </summary>
        private static readonly Regex ControllerId = new Regex(
            @",?""cid"":""(?:[^""\\\r\n]|\\[^\r\n])*\\?(?:""|(?=[\r\n])|\z)",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Same start, but the value runs to the end of the line unclosed, so the next line begins
        /// with its tail.
        /// </summary>
        private static readonly Regex OpenId = new Regex(
            @",?""cid"":""(?:[^""\\\r\n]|\\[^\r\n])*\\?\z",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// The rest of the value, escaped pairs included, and then the closing quote. With an empty
        /// rest, a line starting with a bare quote also matches.
        /// </summary>
        private static readonly Regex RestOfId = new Regex(
            @"^(?:[^""\\\r\n]|\\[^\r\n])*""",
            RegexOptions.CultureInvariant);

        private bool _insideId;

        internal string ForLog(string line)
        {
            if (line == null) return null;

            // Only the line right after an open id can hold its rest.
            if (_insideId)
            {
                _insideId = false;
                line = RestOfId.Replace(line, string.Empty, 1);
            }

            // Lines without a "cid" key are returned with at most their leading tail removed.
            if (line.IndexOf("\"cid\"", StringComparison.Ordinal) < 0) return line;

            // Tested before the replacement, which would remove the open id as well.
            _insideId = OpenId.IsMatch(line);
            return ControllerId.Replace(line, string.Empty);
        }
    }
}
