/*
 * Runs a Terminal.Gui console window around a running child server: the constructor subscribes to
 * the child's events, and Build lays out the log, roster, hint, command line and status bar and
 * starts a one-second status refresh. Child events arrive off the UI thread and are routed through
 * Invoke onto the main loop, while log lines go through a queue and a flag so a burst costs one
 * drain. Phase, detail, password flag, player count and exit state are fields shared by the
 * handlers and UpdateStatus, which rebuilds the status text from them. The handlers touch controls
 * that only Build creates, so Build has to run before the child raises events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Terminal.Gui;
using NStack;

namespace BannerlordCoopServer.Tui
{
    /// <summary>
    /// The launcher window: a scrolling log pane, a live roster pane (right), a command line
    /// with autocomplete, and a status bar.
    ///
    /// Events raised by the child server arrive on background threads and are marshalled onto
    /// the main loop; log lines are queued and drained in one UI trip per burst.
    ///
    /// Keys: Tab autocompletes, PgUp/PgDn scroll the log, F10 stops the server.
    /// "clear" clears the log; "stop" stops; everything else is forwarded to the game's own
    /// command processor.
    /// </summary>
    internal sealed class TuiApp
    {
        private readonly ChildServer _child;
        private readonly LaunchPlan _plan;
        private readonly Options _opts;
        private readonly LogFile _logFile;

        private Terminal.Gui.Label _hint = null!;
        private LogPane _log = null!;
        private FrameView _playersFrame = null!;
        private ListView _playersList = null!;
        private CommandField _command = null!;
        private StatusBar _statusBar = null!;
        private StatusItem _statusText = null!;

        /// <summary>
        /// Holds (text, isErr) pairs; OnLine fills it from whatever thread raises LineReceived, and
        /// only DrainLines on the UI thread empties it.
        /// </summary>
        private readonly ConcurrentQueue<(string, bool)> _pendingLines = new();
        /// <summary>
        /// 0 means no drain is queued and 1 means one is; OnLine and DrainLines swap it atomically.
        /// </summary>
        private int _drainScheduled;

        private readonly DateTime _startedUtc = DateTime.UtcNow;
        /// <summary>
        /// Raw phase string, set by the child or locally; UpdateStatus maps the known values to
        /// display text and shows any other value as it is.
        /// </summary>
        private string _phase = "starting";
        private string? _detail;
        // True when the running save is password-protected.
        private bool _passwordOn;
        private int _playerCount;
        /// <summary>
        /// Once set, typed commands are refused, and stop or F10 closes the window instead of
        /// signalling the child.
        /// </summary>
        private bool _childExited;
        private int _childExitCode;

        /// <summary>Width of the right-hand roster pane.</summary>
        private const int PlayersPaneWidth = 30;

        public TuiApp(ChildServer child, LaunchPlan plan, Options opts, LogFile logFile)
        {
            _child = child;
            _plan = plan;
            _opts = opts;
            _logFile = logFile;

            // LineReceived is not wrapped in Invoke here, because OnLine queues the line and
            // schedules its own drain.
            child.LineReceived += OnLine;
            child.PlayersChanged += list => Invoke(() => OnPlayers(list));
            // The second state argument is discarded; phase, detail and password flag go to the
            // three-argument OnState.
            child.StateChanged += (phase, _, detail, pw) => Invoke(() => OnState(phase, detail, pw));
            child.CommandsAdvertised += (builtin, game) => Invoke(() =>
            {
                _command.SetCommands(builtin, game);
                AddLocal($"[launcher] autocomplete ready: {builtin.Count} server + {game.Count} game commands (Tab)", isErr: false);
            });
            child.Exited += code => Invoke(() => OnChildExited(code));
        }

        /// <summary>Launcher-produced lines go to the log pane and the log file.</summary>
        private void AddLocal(string line, bool isErr, bool wrap = false)
        {
            if (wrap) _log.AddWrapped(line, isErr);
            else _log.Add(line, isErr);
            // A null log file is tolerated, and the line then reaches only the pane; child output
            // drained by DrainLines is written to the pane only, not through here.
            _logFile?.WriteLine(line);
        }

        // ---- construction -------------------------------------------------------

        public void Build(Toplevel top)
        {
            var scheme = BuildScheme();
            top.ColorScheme = scheme;

            // Layout: log (fills, minus the players pane on the right) / players pane /
            // hint line / command line / status bar.
            var logFrame = new FrameView("Log")
            {
                X = 0, Y = 0, Width = Dim.Fill(PlayersPaneWidth), Height = Dim.Fill(3),
                ColorScheme = scheme,
            };
            _log = new LogPane { X = 0, Y = 0, Width = Dim.Fill(), Height = Dim.Fill() };
            logFrame.Add(_log);

            // Anchored 30 columns from the right edge, exactly the width the log frame leaves free
            // with Dim.Fill(PlayersPaneWidth); both stop 3 rows from the bottom for the hint,
            // command line and status bar.
            _playersFrame = new FrameView("Players (0)")
            {
                X = Pos.AnchorEnd(PlayersPaneWidth), Y = 0,
                Width = PlayersPaneWidth, Height = Dim.Fill(3),
                ColorScheme = scheme,
            };
            // CanFocus is false so keyboard focus stays on the command line.
            _playersList = new ListView(new List<string>())
            {
                X = 0, Y = 0, Width = Dim.Fill(), Height = Dim.Fill(), CanFocus = false,
            };
            _playersFrame.Add(_playersList);

            // Sits on the third row from the bottom, just above the prompt; its text comes only
            // from the command field's HintChanged event.
            _hint = new Terminal.Gui.Label(string.Empty)
            {
                X = 2, Y = Pos.AnchorEnd(3), Width = Dim.Fill(), Height = 1,
                ColorScheme = new ColorScheme
                {
                    Normal = Application.Driver.MakeAttribute(Color.DarkGray, Color.Black),
                },
            };

            var prompt = new Terminal.Gui.Label("> ")
            {
                X = 0, Y = Pos.AnchorEnd(2), Width = 2, Height = 1,
                ColorScheme = new ColorScheme
                {
                    Normal = Application.Driver.MakeAttribute(Color.BrightCyan, Color.Black),
                },
            };
            // All four attributes are the same, so the field looks identical whether or not it has
            // focus.
            _command = new CommandField
            {
                X = 2, Y = Pos.AnchorEnd(2), Width = Dim.Fill(), Height = 1,
                ColorScheme = new ColorScheme
                {
                    Normal = Application.Driver.MakeAttribute(Color.White, Color.Black),
                    Focus = Application.Driver.MakeAttribute(Color.White, Color.Black),
                    HotNormal = Application.Driver.MakeAttribute(Color.White, Color.Black),
                    HotFocus = Application.Driver.MakeAttribute(Color.White, Color.Black),
                },
            };
            _command.CommandSubmitted += OnCommand;
            // A null hint clears the label rather than leaving the previous hint.
            _command.HintChanged += hint => _hint.Text = hint ?? string.Empty;
            _command.StopKeyPressed += StopChild;
            // Focus stays on the command field, so PgUp/PgDn reach the log only through this
            // forwarding.
            _command.ScrollKeyPressed += key => _log.HandleScrollKey(key);

            // Key.Null with no action makes this a display-only item whose Title UpdateStatus
            // rewrites.
            _statusText = new StatusItem(Key.Null, string.Empty, null);
            _statusBar = new StatusBar(new[]
            {
                new StatusItem(Key.F10, "~F10~ Stop", StopChild),
                _statusText,
            })
            {
                ColorScheme = scheme,
            };

            top.Add(logFrame, _playersFrame, _hint, prompt, _command, _statusBar);
            _command.SetFocus();

            // Starts from the plan; later state events from the child overwrite it.
            _passwordOn = _plan.HasPassword;
            foreach (var banner in _plan.BannerLines(_opts, _logFile?.Path))
                AddLocal(banner, isErr: false);

            if (_plan.WillBootstrapSave)
                AddLocal($"[launcher] save '{_plan.SaveName}.sav' not present; a fresh sandbox will be created from {_plan.BlankSave}", isErr: false);

            AddLocal("[launcher] campaign load takes ~30-60s and prints a lot of engine diagnostics — normal, not an error.", isErr: false);
            AddLocal("[launcher] ready when you see: [DedicatedServer] SERVING   ·   'help' lists commands   ·   F10 stops", isErr: false);
            // The blank separator goes only to the pane, not to the log file.
            _log.Add(string.Empty, false);

            UpdateStatus();
            // The 1 s clock: a main-loop timeout refreshes the status bar (uptime) every second.
            Application.MainLoop.AddTimeout(TimeSpan.FromSeconds(1), _ =>
            {
                UpdateStatus();
                // Returning true keeps the timeout repeating; false would stop the clock after one
                // tick.
                return true;
            });
        }

        private static ColorScheme BuildScheme() => new()
        {
            Normal = Application.Driver.MakeAttribute(Color.Gray, Color.Black),
            Focus = Application.Driver.MakeAttribute(Color.White, Color.Black),
            HotNormal = Application.Driver.MakeAttribute(Color.BrightYellow, Color.Black),
            HotFocus = Application.Driver.MakeAttribute(Color.BrightYellow, Color.Black),
            Disabled = Application.Driver.MakeAttribute(Color.DarkGray, Color.Black),
        };

        // ---- thread-safe UI mutation ---------------------------------------------

        private static void Invoke(Action action)
        {
            var loop = Application.MainLoop;
            // If no main loop exists, the action is silently dropped.
            loop?.Invoke(action);
        }

        private void OnLine(string line, bool isErr)
        {
            _pendingLines.Enqueue((line, isErr));
            // One coalesced UI trip per burst, no matter how many lines arrive while the
            // main loop is busy.
            if (Interlocked.Exchange(ref _drainScheduled, 1) == 0)
                Invoke(DrainLines);
        }

        /// <summary>
        /// Runs on the UI thread. Interlocked.Exchange clears the flag BEFORE draining, so a
        /// line enqueued after the drain's TryDequeue loop exits can never strand with no
        /// drain scheduled.
        /// </summary>
        private void DrainLines()
        {
            Interlocked.Exchange(ref _drainScheduled, 0);
            while (_pendingLines.TryDequeue(out var pending))
            {
                _log.Add(pending.Item1, pending.Item2);
                // A "SERVING" line promotes the phase and requests an immediate resync.
                if (_phase != "serving" && _phase != "stopping"
                    && pending.Item1 != null
                    && pending.Item1.StartsWith("[DedicatedServer] SERVING", StringComparison.Ordinal))
                {
                    OnState("serving", null);
                    _child.RequestResync();
                }
            }
        }

        private void OnPlayers(List<PlayerInfo> players)
        {
            _playerCount = players.Count;
            _playersFrame.Title = $"Players ({players.Count})";

            var lines = new List<string>(players.Count);
            foreach (var p in players)
                lines.Add($"#{p.Id} {p.Name}  ({p.State})");
            // The placeholder row is display only; the title and _playerCount still show 0.
            if (lines.Count == 0) lines.Add("  (no one online)");
            _playersList.SetSource(lines);

            // The command field gets the same list the roster shows.
            _command.SetPlayers(players);
            UpdateStatus();
        }

        private void OnState(string phase, string? detail)
        {
            // A null phase keeps the previous one, but detail is always replaced, so a null detail
            // clears the old one.
            _phase = phase ?? _phase;
            _detail = detail;
            UpdateStatus();
        }

        private void OnState(string phase, string? detail, bool passwordProtected)
        {
            _passwordOn = passwordProtected;
            OnState(phase, detail);
        }

        private void OnChildExited(int code)
        {
            _childExited = true;
            _childExitCode = code;

            // A clean exit, or one we asked for, closes the window; a crash keeps it up
            // with tips.
            if (_child.StopRequested || code == 0)
            {
                // StopRequested covers both F10 and a typed stop word, so an exit the user asked
                // for closes the window even with a nonzero code.
                Application.RequestStop();
                return;
            }

            _log.Add(string.Empty, false);
            AddLocal($"[launcher] the server exited unexpectedly (code {code}).", isErr: true);
            AddLocal("[launcher] scroll up for the reason (PgUp), or re-run with --trace for MonoMod + crash-dump diagnostics.", isErr: true);
            foreach (var tip in ExitCodeHints.Get(code))
                AddLocal($"[launcher] {tip}", isErr: true, wrap: true);
            // "exited" is not in UpdateStatus's map, so it shows verbatim, followed by "(code N)".
            _phase = "exited";
            _detail = $"code {code}";
            UpdateStatus();
        }

        // ---- input ---------------------------------------------------------------

        private void OnCommand(string line)
        {
            // Only the first space-separated word is matched, lowercased; e.g. "STOP now" gives
            // "stop" and stops the server, while an empty line or a leading space gives "" and the
            // whole line is forwarded.
            var head = line.Split(' ', StringSplitOptions.None)[0].ToLowerInvariant();
            switch (head)
            {
                case "clear":
                    _log.ClearLines();
                    return;
                // These words are checked before the exit test, so they still work after the child
                // has gone.
                case "stop" or "shutdown" or "quit" or "exit":
                    StopChild();
                    return;
            }

            if (_childExited)
            {
                AddLocal("[launcher] the server is not running — F10 closes this window", isErr: true);
                return;
            }

            // The full original line is sent, not the lowercased head.
            if (!_child.SendCommand(line))
                AddLocal("[launcher] could not reach the server (it may be shutting down)", isErr: true);
        }

        private void StopChild()
        {
            // With the child already gone there is nothing to stop, so this closes the window.
            if (_childExited)
            {
                Application.RequestStop();
                return;
            }

            // Second press while stopping: force it.
            if (_child.StopRequested)
            {
                // The same RequestStop call is made again; only the log line marks this press as
                // escalated.
                AddLocal("[launcher] force-killing the engine…", isErr: true);
                _child.RequestStop();
                return;
            }

            AddLocal("[launcher] stopping the server (saving the world first — up to ~30s)…", isErr: false);
            // The phase is set locally before the child reports it, so the status bar and the
            // SERVING check in DrainLines react at once.
            _phase = "stopping";
            UpdateStatus();
            _child.RequestStop();
        }

        private void UpdateStatus()
        {
            var uptime = DateTime.UtcNow - _startedUtc;

            // Any phase not listed, such as "exited", passes through unchanged.
            var phase = _phase switch
            {
                "boot" or "starting" => "booting engine",
                "loading" => "loading campaign",
                "serving" => "SERVING",
                "stopping" => "stopping",
                "fatal" => "FATAL",
                _ => _phase,
            };
            var detail = string.IsNullOrEmpty(_detail) ? string.Empty : $" ({_detail})";
            var pw = _passwordOn ? " · password" : string.Empty;

            // Hours come from TotalHours cast to int and do not wrap at 24; e.g. 26 h 5 min 3 s
            // shows "up 26:05:03".
            _statusText.Title = (ustring)$"{phase}{detail} · save {_plan.SaveName} · port {_plan.CoopJoinPort}{pw} · players {_playerCount} · up {(int)uptime.TotalHours}:{uptime.Minutes:00}:{uptime.Seconds:00}";
            // Setting Title alone does not redraw the bar; SetNeedsDisplay makes the new text
            // appear.
            _statusBar.SetNeedsDisplay();
        }
    }
}
