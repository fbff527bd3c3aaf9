/*
 * CommandField handles editing keys itself and passes submitted lines, hint text, stop keys and
 * scroll keys out through events. It fills its completion lists from SetCommands and SetPlayers.
 * LogPane stores classified lines up to a fixed cap. A scroll-back offset counts how many of the
 * newest lines sit hidden below the window, and Redraw draws the window that ends at that offset.
 * LogPane.HandleScrollKey takes the same keys that CommandField raises through ScrollKeyPressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Terminal.Gui;

namespace BannerlordCoopServer.Tui
{
    /// <summary>
    /// The command line: Enter submits, Tab completes command names (and player
    /// names or ids after 'kick'), Up/Down walk the history, Ctrl+C/Ctrl+Q ask
    /// to stop, and the scroll keys are passed on to the log pane.
    /// </summary>
    internal sealed class CommandField : TextField
    {
        /// <summary>
        /// Default names, used until SetCommands replaces them with the child's lists.
        /// </summary>
        private readonly List<string> _commands = new List<string>
        {
            "help", "status", "players", "save", "say", "kick", "stop", "clear"
        };
        private readonly List<string> _playerNames = new List<string>();
        private readonly List<string> _history = new List<string>();
        /// <summary>
        /// -1 means the operator is not walking history; any other value indexes _history.
        /// </summary>
        private int _historyIndex = -1;
        /// <summary>
        /// Holds the text typed before the first Up, so that moving Down past the newest entry
        /// brings it back.
        /// </summary>
        private string _draft = string.Empty;
        /// <summary>
        /// The candidates that repeated Tab presses step through; null means no cycle is active.
        /// </summary>
        private List<string> _cycle;
        private int _cycleIndex;

        public event Action<string> CommandSubmitted;
        public event Action<string> HintChanged;
        public event Action StopKeyPressed;
        public event Action<Key> ScrollKeyPressed;

        public CommandField() : base(string.Empty)
        {
            // Any text change, typing included, ends the Tab cycle; ApplyCompletion restores the
            // cycle around its own change.
            TextChanged += _ =>
            {
                _cycle = null;
                UpdateHint();
            };
        }

        public void SetCommands(IEnumerable<string> builtin, IEnumerable<string> game)
        {
            _commands.Clear();
            _commands.AddRange(builtin);
            // 'clear' is added here so it stays completable whatever the child sends; if it is
            // also advertised, Distinct in CurrentCandidates removes the duplicate.
            _commands.Add("clear");
            _commands.AddRange(game);
        }

        public void SetPlayers(IEnumerable<PlayerInfo> players)
        {
            _playerNames.Clear();
            // Each player always adds its id and adds its name only when the name is non-empty and
            // does not start with '('. For example, id 3 with name "(joining)" adds only "3".
            foreach (var player in players)
            {
                if (!string.IsNullOrEmpty(player.Name) &&
                    !player.Name.StartsWith("(", StringComparison.Ordinal))
                {
                    _playerNames.Add(player.Name);
                }
                _playerNames.Add(player.Id.ToString());
            }
        }

        public override bool ProcessKey(KeyEvent kb)
        {
            switch (kb.Key)
            {
                case Key.Enter:
                    Submit();
                    return true;
                case Key.Tab:
                    Complete();
                    return true;
                case Key.CursorUp:
                    HistoryMove(-1);
                    return true;
                case Key.CursorDown:
                    HistoryMove(1);
                    return true;
                // Both keys are consumed here and raise StopKeyPressed; returning true keeps them
                // away from the base TextField.
                case Key.C | Key.CtrlMask:
                case Key.Q | Key.CtrlMask:
                    StopKeyPressed?.Invoke();
                    return true;
                case Key.PageUp:
                case Key.PageDown:
                case Key.Home | Key.CtrlMask:
                case Key.End | Key.CtrlMask:
                    ScrollKeyPressed?.Invoke(kb.Key);
                    return true;
                // Esc clears the text when there is some; with an empty field it falls through to
                // the base handling.
                case Key.Esc:
                    if (Text.ToString().Length > 0)
                    {
                        Text = string.Empty;
                        return true;
                    }
                    break;
            }
            return base.ProcessKey(kb);
        }

        private void Submit()
        {
            string line = Text.ToString().Trim();
            if (line.Length == 0) return;
            // Only repeats of the newest entry are skipped: "save", "save" stores one entry, but
            // "save", "status", "save" stores three.
            if (_history.Count == 0 || _history[_history.Count - 1] != line)
            {
                _history.Add(line);
            }
            _historyIndex = -1;
            _draft = string.Empty;
            Text = string.Empty;
            CommandSubmitted?.Invoke(line);
        }

        private void HistoryMove(int direction)
        {
            // With history [a, b, c] and "x" typed: Up saves "x" and shows c, Up again shows b,
            // and Up at a stays on a. Down past c shows "x" again and ends browsing. Down while
            // not browsing does nothing.
            if (_history.Count == 0) return;
            if (_historyIndex == -1)
            {
                if (direction > 0) return;
                _draft = Text.ToString();
                _historyIndex = _history.Count - 1;
            }
            else
            {
                _historyIndex += direction;
                if (_historyIndex >= _history.Count)
                {
                    _historyIndex = -1;
                    SetTextToEnd(_draft);
                    return;
                }
                if (_historyIndex < 0) _historyIndex = 0;
            }
            SetTextToEnd(_history[_historyIndex]);
        }

        private void SetTextToEnd(string text)
        {
            Text = text ?? string.Empty;
            CursorPosition = Text.ToString().Length;
        }

        private void Complete()
        {
            // While a cycle is active, each Tab moves to the next candidate and wraps back to the
            // first after the last.
            if (_cycle != null && _cycle.Count > 1)
            {
                _cycleIndex = (_cycleIndex + 1) % _cycle.Count;
                ApplyCompletion(_cycle[_cycleIndex], _cycle.Count == 1);
                return;
            }

            var (token, candidates) = CurrentCandidates();
            if (candidates.Count == 0) return;
            if (candidates.Count == 1)
            {
                ApplyCompletion(candidates[0], true);
                return;
            }

            // If the candidates share more than the typed token, the token is extended. For
            // example, ids 120 and 125 after "kick 1" give the prefix "12". Otherwise a cycle
            // starts at the first candidate in sorted order.
            string prefix = LongestCommonPrefix(candidates);
            if (prefix.Length > token.Length)
            {
                ApplyCompletion(prefix, false);
            }
            else
            {
                _cycle = candidates;
                _cycleIndex = 0;
                ApplyCompletion(candidates[0], false);
            }
            // The match list is shown after both a prefix extension and a cycle start; a single
            // match has already returned with no list.
            ShowMatches(candidates);
        }

        private (string Token, List<string> Candidates) CurrentCandidates()
        {
            string text = Text.ToString();
            // The token is the text after the last space. Position 0 means the first word, which
            // completes against command names. Only an argument after "kick" completes against
            // players, so "say hel" gets no candidates.
            int tokenStart = text.LastIndexOf(' ') + 1;
            string token = text.Substring(tokenStart);
            IEnumerable<string> source;
            if (tokenStart == 0)
            {
                source = _commands;
            }
            else if (text.Substring(0, tokenStart).TrimEnd().Equals("kick", StringComparison.OrdinalIgnoreCase))
            {
                source = _playerNames;
            }
            else
            {
                return (token, new List<string>());
            }

            // The filter and the ordering both ignore case. Distinct drops names that appear
            // twice, such as two players with the same name.
            var matches = source
                .Where(c => c.StartsWith(token, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
                .ToList();
            return (token, matches);
        }

        private void ApplyCompletion(string completion, bool final)
        {
            string text = Text.ToString();
            int tokenStart = text.LastIndexOf(' ') + 1;
            // Setting the text clears the cycle; keep it across the change.
            var cycle = _cycle;
            int cycleIndex = _cycleIndex;
            // A final completion appends a space, so the next Tab starts a new token; after "kick
            // " that token completes against player names.
            SetTextToEnd(text.Substring(0, tokenStart) + completion + (final ? " " : string.Empty));
            _cycle = cycle;
            _cycleIndex = cycleIndex;
        }

        /// <summary>
        /// The comparison ignores case but keeps the casing of the first value: "Stop" and "status"
        /// give "St". values must not be empty, and Complete only calls it with two or more.
        /// </summary>
        private static string LongestCommonPrefix(List<string> values)
        {
            string prefix = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                string value = values[i];
                int n = 0;
                while (n < prefix.Length && n < value.Length &&
                       char.ToLowerInvariant(prefix[n]) == char.ToLowerInvariant(value[n]))
                {
                    n++;
                }
                prefix = prefix.Substring(0, n);
            }
            return prefix;
        }

        private void UpdateHint()
        {
            if (Text.ToString().Length == 0)
            {
                HintChanged?.Invoke(string.Empty);
                return;
            }

            var (token, candidates) = CurrentCandidates();
            // The hint is cleared when nothing matches, or when the text already equals the only
            // match.
            if (candidates.Count == 0 ||
                (candidates.Count == 1 && candidates[0].Equals(token, StringComparison.OrdinalIgnoreCase)))
            {
                HintChanged?.Invoke(string.Empty);
                return;
            }
            ShowMatches(candidates);
        }

        private void ShowMatches(List<string> candidates)
        {
            // At most 8 names are shown; for example, 11 candidates show 8 names and "(+3 more)".
            string hint = string.Join("  ", candidates.Take(8));
            if (candidates.Count > 8)
            {
                hint += $"  (+{candidates.Count - 8} more)";
            }
            HintChanged?.Invoke(hint);
        }
    }

    /// <summary>
    /// Appended log text. Redraw shows the newest lines, or an older window while
    /// the operator has scrolled back. Each line is classified on its own.
    /// </summary>
    internal sealed class LogPane : View
    {
        private enum LineKind { Normal, Dedicated, Coop, Error, Warning, Command, Notice }

        /// <summary>
        /// Lines beyond this cap are dropped from the oldest end.
        /// </summary>
        private const int Capacity = 5_000;
        private readonly List<(string Text, LineKind Kind)> _lines = new List<(string, LineKind)>(1024);
        /// <summary>
        /// The number of newest lines hidden below the window; 0 is the live view.
        /// </summary>
        private int _scrollBack;

        public LogPane()
        {
            // The pane never takes focus; it scrolls only through HandleScrollKey and the mouse
            // wheel.
            CanFocus = false;
        }

        /// <summary>
        /// The clear command clears the widget only, never the session file.
        /// </summary>
        public void ClearLines()
        {
            _lines.Clear();
            _scrollBack = 0;
            SetNeedsDisplay();
        }

        public void HandleScrollKey(Key key)
        {
            switch (key)
            {
                // A page is the height minus one, so one line stays visible across the jump; it is
                // at least 1 on a pane one row tall.
                case Key.PageUp:       ScrollBy(Math.Max(1, Bounds.Height - 1)); break;
                case Key.PageDown:     ScrollBy(-Math.Max(1, Bounds.Height - 1)); break;
                case Key.Home | Key.CtrlMask:
                                       // Ctrl+Home jumps to the oldest lines and Ctrl+End returns
                                       // to the live view.
                                       ScrollBy(MaxScrollBack()); break;
                case Key.End | Key.CtrlMask:
                                       ScrollBy(-_scrollBack); break;
            }
        }

        public void Add(string line, bool isStdErr)
        {
            _lines.Add((line ?? string.Empty, Classify(line, isStdErr)));
            if (_lines.Count > Capacity)
            {
                _lines.RemoveRange(0, _lines.Count - Capacity);
            }
            // While scrolled back, each new line raises the offset by one so the same lines stay
            // on screen: an offset of 10 becomes 11, up to the maximum.
            if (_scrollBack > 0)
            {
                _scrollBack = Math.Min(_scrollBack + 1, MaxScrollBack());
            }
            SetNeedsDisplay();
        }

        /// <summary>
        /// Splits a line into rows of the pane width before storing it, since
        /// Redraw shows only the first Width cells of each row.
        /// </summary>
        public void AddWrapped(string line, bool isStdErr)
        {
            // Before layout the width can be 0, so it is raised to 1. A 200-character line at
            // width 80 becomes rows of 80, 80 and 40. An empty line adds no row at all.
            int width = Math.Max(1, Bounds.Width);
            for (int i = 0; i < line.Length; i += width)
            {
                Add(line.Substring(i, Math.Min(width, line.Length - i)), isStdErr);
            }
        }

        private static LineKind Classify(string line, bool isStdErr)
        {
            if (string.IsNullOrEmpty(line)) return LineKind.Normal;
            // Order matters here. The command echo is checked before the error words, so an echoed
            // command containing "ERROR" stays a Command. Any other stderr line is an Error, and
            // errors outrank warnings. Apart from the two player phrases, the matches are
            // case-sensitive.
            if (line.StartsWith("[DedicatedServer] > ", StringComparison.Ordinal))
                return LineKind.Command;
            if (line.IndexOf("FATAL", StringComparison.Ordinal) >= 0
                || line.IndexOf("ERROR", StringComparison.Ordinal) >= 0
                || line.IndexOf("ASSERT", StringComparison.Ordinal) >= 0
                || line.IndexOf("Exception", StringComparison.Ordinal) >= 0
                || isStdErr)
                return LineKind.Error;
            if (line.IndexOf("WARN", StringComparison.Ordinal) >= 0) return LineKind.Warning;
            if (line.IndexOf("SERVING", StringComparison.Ordinal) >= 0
                || line.IndexOf("player connect", StringComparison.OrdinalIgnoreCase) >= 0
                || line.IndexOf("player entered", StringComparison.OrdinalIgnoreCase) >= 0)
                return LineKind.Notice;
            if (line.StartsWith("[DedicatedServer]", StringComparison.Ordinal))
                return LineKind.Dedicated;
            if (line.StartsWith("[Coop]", StringComparison.Ordinal)) return LineKind.Coop;
            return LineKind.Normal;
        }

        /// <summary>
        /// For example, 100 lines in a pane 30 rows high give at most 70 lines of scroll-back.
        /// </summary>
        private int MaxScrollBack() => Math.Max(0, _lines.Count - Bounds.Height);

        private void ScrollBy(int delta)
        {
            // Clamped to between 0 (live) and the oldest full window.
            int next = Math.Max(0, Math.Min(_scrollBack + delta, MaxScrollBack()));
            if (next != _scrollBack)
            {
                _scrollBack = next;
                SetNeedsDisplay();
            }
        }

        public override void Redraw(Rect bounds)
        {
            Driver.SetAttribute(GetNormalColor());
            Clear();
            int height = Bounds.Height, width = Bounds.Width;
            if (height <= 0 || width <= 0) return;

            int end = _lines.Count - _scrollBack;
            int start = Math.Max(0, end - height);
            for (int i = start; i < end; i++)
            {
                Driver.SetAttribute(AttributeFor(_lines[i].Kind));
                Move(0, i - start, false);
                string text = _lines[i].Text;
                // Text wider than the pane is cut off; AddWrapped splits lines beforehand so that
                // nothing is lost.
                Driver.AddStr(text.Length > width ? text.Substring(0, width) : text);
            }

            if (_scrollBack > 0)
            {
                // The note is drawn at the top right and is skipped when the pane is narrower than
                // the note.
                string note = $" ↑ {_scrollBack} more (Ctrl+End: live) ";
                if (note.Length <= width)
                {
                    Driver.SetAttribute(AttributeFor(LineKind.Warning));
                    Move(width - note.Length, 0, false);
                    Driver.AddStr(note);
                }
            }
        }

        private Terminal.Gui.Attribute AttributeFor(LineKind kind)
        {
            switch (kind)
            {
                case LineKind.Error:     return Driver.MakeAttribute(Color.BrightRed, Color.Black);
                case LineKind.Warning:   return Driver.MakeAttribute(Color.BrightYellow, Color.Black);
                case LineKind.Command:   return Driver.MakeAttribute(Color.BrightCyan, Color.Black);
                case LineKind.Notice:    return Driver.MakeAttribute(Color.BrightGreen, Color.Black);
                case LineKind.Dedicated: return Driver.MakeAttribute(Color.White, Color.Black);
                case LineKind.Coop:      return Driver.MakeAttribute(Color.Cyan, Color.Black);
                default:                 return Driver.MakeAttribute(Color.Gray, Color.Black);
            }
        }

        public override bool MouseEvent(MouseEvent me)
        {
            // Each wheel step scrolls 3 lines, with up moving toward older lines.
            if (me.Flags.HasFlag(MouseFlags.WheeledUp)) { ScrollBy(3); return true; }
            if (me.Flags.HasFlag(MouseFlags.WheeledDown)) { ScrollBy(-3); return true; }
            return base.MouseEvent(me);
        }
    }
}
