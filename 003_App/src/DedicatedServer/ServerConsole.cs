/*
 * Runs an operator console for a headless server. A background thread only reads raw input and
 * queues trimmed, non-empty lines, and Pump, called by the host, dequeues them, echoes them and
 * dispatches them on the caller's thread. Dispatch matches the lowercased first word against fixed
 * verbs and forwards any other dotted word to CommandLineFunctionality. One verb carries a managed
 * line with a session id: its command goes first to the coop command registry, then to the
 * function table, and exactly one tagged reply goes back through WriteReply. The structured
 * replies are JSON built by hand, with text values passed through EscapeJson.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using App;
using App.Checks;
using App.Localization;
using Coop.Core.Server.Connections;
using Common.Commands;
using Common.Messaging;
using Common.Network;
using GameInterface;
using GameInterface.Services.GameDebug.Messages;
using LiteNetLib;
using TaleWorlds.Library;

namespace DedicatedServer
{
    /// <summary>
    /// Operator console for a headless instance. Lines are read on a background thread and
    /// <see cref="Pump"/>ed by the caller.
    /// </summary>
    public static class ServerConsole
    {
        // The reader thread only deposits raw lines; every command runs in Pump.
        private static readonly ConcurrentQueue<string> Lines = new();
        /// <summary>
        /// Set by the first Install, so later calls do not start a second reader thread.
        /// </summary>
        private static bool installed;

        /// <summary>
        /// Read by WriteStatusJson to choose the value of its last field.
        /// </summary>
        internal static bool MachineReadable;

        /// <summary>Begins reading console lines on a daemon thread (idempotent).</summary>
        public static void Install()
        {
            if (installed)
                return;

            installed = true;
            // A background thread does not keep the process alive while it is blocked in ReadLine.
            Thread thread = new(Read) { IsBackground = true, Name = StringTable.CachedString663() };
            thread.Start();
        }

        private static void Read()
        {
            try
            {
                // Redirected input is decoded as UTF-8 rather than with Console.In's encoding.
                TextReader input = Console.IsInputRedirected ? new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false)) : Console.In;
                // The loop ends when ReadLine returns null at the end of the stream. Blank lines
                // are dropped, so the queue never holds an empty string.
                while (input.ReadLine() is { } raw)
                {
                    string trimmed = raw.Trim();
                    if (trimmed.Length > 0)
                        Lines.Enqueue(trimmed);
                }
            }
            catch
            {
                // The stream closed (console closed or redirected input exhausted); remaining entries drain.
            }
        }

        /// <summary>Queues a line for the next pump, as if the operator had typed it.</summary>
        internal static void Enqueue(string raw)
        {
            // Applies the same trimming as the reader, so an injected line is handled like a typed
            // one. The ConcurrentQueue accepts it from any thread.
            string trimmed = raw.Trim();
            if (trimmed.Length > 0)
                Lines.Enqueue(trimmed);
        }

        /// <summary>
        /// Executes each line received since the last pump.
        /// </summary>
        public static void Pump()
        {
            // Drains until the queue is empty, including lines that arrive during the loop.
            while (Lines.TryDequeue(out string line))
            {
                // Each line is echoed except one exact command string and lines with a given
                // prefix. The check is case-sensitive, unlike the lowercased match in Dispatch, so
                // another casing of that command is still echoed.
                if (line != StringTable.CachedString664() && !line.StartsWith(StringTable.CachedString534(), StringComparison.Ordinal))
                    Console.WriteLine(StringTable.CachedString665() + line);
                
                // An exception from one command is printed with its line, and the loop goes on to
                // the next line.
                try { Dispatch(line); }
                catch (Exception e) { Console.WriteLine(StringTable.CachedString666() + line + StringTable.CachedString667() + e); }
            }
        }

        private static void Dispatch(string input)
        {
            // Input is trimmed and non-empty, so parts[0] always exists. The split stops after the
            // first word, and the remainder is trimmed because it may keep spaces.
            string[] parts = input.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0];
            string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            // Only the matching uses lowercase. The original verb is kept for function names and
            // messages.
            string command = verb.ToLowerInvariant();

            if (command == StringTable.CachedString664())
            {
                Status();
                return;
            }

            if (command == StringTable.CachedString668())
            {
                // The whole input is passed, because the managed-line parser reads the full line.
                IdPlayer(input);
                return;
            }

            if (command == StringTable.CachedString669())
            {
                DumpHelp();
                return;
            }

            if (command == StringTable.CachedString483())
            {
                CoopServerHost.RequestStatusLog();
                return;
            }

            if (command == StringTable.CachedString675())
            {
                PlayerRoster.PrintRoster();
                return;
            }

            if (command == StringTable.CachedString670())
            {
                CoopServerHost.TrySave(StringTable.CachedString677());
                return;
            }

            // Four verbs lead to the same shutdown call.
            if (command == StringTable.CachedString485()
                || command == StringTable.CachedString671()
                || command == StringTable.CachedString672()
                || command == StringTable.CachedString673())
            {
                CoopServerHost.Shutdown(true);
                return;
            }

            if (command == StringTable.CachedString674())
            {
                Kick(rest);
                return;
            }

            if (command == StringTable.CachedString676())
            {
                Say(rest);
                return;
            }

            // An unmatched verb containing a dot is treated as a function name and passed on with
            // its case unchanged.
            if (verb.IndexOf('.') >= 0)
            {
                RunFunction(verb, rest);
                return;
            }

            Console.WriteLine(StringTable.CachedString678() + verb + StringTable.CachedString679());
        }

        private static void DumpHelp()
        {
            Console.WriteLine(StringTable.CachedString680());
            Console.WriteLine(StringTable.CachedString681());
            Console.WriteLine(StringTable.CachedString682());
            Console.WriteLine(StringTable.CachedString683());
            Console.WriteLine(StringTable.CachedString684());
            Console.WriteLine(StringTable.CachedString685());
            Console.WriteLine(StringTable.CachedString686());
            Console.WriteLine(StringTable.CachedString687());
        }

        private static void Kick(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Console.WriteLine(StringTable.CachedString688());
                return;
            }

            if (!ContainerProvider.TryResolve<IConnectionCollection>(out IConnectionCollection collection))
            {
                Console.WriteLine(StringTable.CachedString689());
                return;
            }

            // Connections that are null or have no peer are left out before matching.
            List<IConnectionLogic> entries = new();
            foreach (IConnectionLogic connection in collection)
            {
                if (connection?.Peer != null)
                    entries.Add(connection);
            }

            // If the text parses as a field and a value, it is matched against peer ids and player
            // ids. Otherwise the whole text is matched against peer ids and hero names.
            List<IConnectionLogic> matches = ConnectionLineParser.TryParseConnLine(text, out string field, out string value)
                ? ConnectionLineParser.FilterByKeyAndValue(entries, e => e.Peer.Id.ToString(), e => PlayerRoster.GetPlayerIdFor(e.Peer), field, value)
                : ConnectionLineParser.FilterByKey(entries, e => e.Peer.Id.ToString(), e => PlayerRoster.GetHeroName(e.Peer), text);

            if (matches.Count == 0)
            {
                Console.WriteLine(StringTable.CachedString690() + JsonFormatter.StripControlChars(text) + StringTable.Text172());
                return;
            }

            // A kick needs exactly one match. With zero or several matches only a message is
            // printed and nobody is disconnected.
            if (matches.Count > 1)
            {
                Console.WriteLine(StringTable.CachedString691() + JsonFormatter.StripControlChars(text) + StringTable.CachedString692() + matches.Count + StringTable.CachedString693());
                return;
            }

            NetPeer peer = matches[0].Peer;
            // The operator text and the hero name are stripped of control characters before
            // printing. A null hero name is replaced by a fixed string.
            Console.WriteLine(StringTable.CachedString694() + peer.Id + StringTable.Text097() + (JsonFormatter.StripControlChars(PlayerRoster.GetHeroName(peer)) ?? StringTable.CachedString695()) + StringTable.Text150() + ((IPEndPoint)peer).Address + StringTable.Text068());
            peer.Disconnect();
        }

        private static void Say(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Console.WriteLine(StringTable.CachedString696());
                return;
            }

            if (!ContainerProvider.TryResolve<INetwork>(out INetwork network))
            {
                Console.WriteLine(StringTable.CachedString697());
                return;
            }

            // The text goes to all connections as one information message with a fixed prefix, and
            // is then echoed locally.
            network.SendAll(new SendInformationMessage(StringTable.CachedString698() + text));
            Console.WriteLine(StringTable.CachedString699() + text);
        }

        private static void RunFunction(string name, string args)
        {
            bool handled;
            string output = CommandLineFunctionality.CallFunction(name, args, out handled);
            if (!handled)
            {
                Console.WriteLine(StringTable.CachedString700() + name + StringTable.Text172());
                return;
            }

            // Empty output produces a generic message naming the function. Otherwise trailing
            // whitespace is trimmed and line breaks are normalized.
            Console.WriteLine(string.IsNullOrEmpty(output) ? StringTable.Text117() + name + StringTable.CachedString701() : JsonFormatter.NormalizeLineBreaks(output.TrimEnd()));
        }

        private static void IdPlayer(string text)
        {
            if (!ManagedLineFormat.TryParseManagedLine(text, out string sid, out string rest))
            {
                Console.WriteLine(StringTable.CachedString702());
                return;
            }

            // The verb here is not lowercased, unlike in Dispatch.
            string[] parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0];
            string args = parts.Length > 1 ? parts[1].Trim() : string.Empty;

            string reply;
            bool ok;
            try
            {
                string output;
                // The registry is tried first. When it declines, the function table is tried, and
                // a miss there becomes a not-found reply with ok false.
                if (!DispatchInProcess(verb, args, out output, out ok))
                {
                    output = CommandLineFunctionality.CallFunction(verb, args, out ok);
                    if (!ok)
                        output = StringTable.CachedString700() + verb + StringTable.Text172();
                }

                reply = string.IsNullOrEmpty(output) ? StringTable.Text117() + verb + StringTable.CachedString701() : output.TrimEnd();
            }
            catch (Exception e)
            {
                // The reply to the caller carries only a fixed message. The full exception goes to
                // the console.
                ok = false;
                reply = StringTable.CachedString703();
                Console.WriteLine(StringTable.CachedString704() + verb + StringTable.CachedString667() + e);
            }

            WriteReply(ManagedLineFormat.BuildManagedLine(sid, reply, ok));
        }

        /// <summary>Routes registered coop command names through the command registry so their output lands in the reply.</summary>
        private static bool DispatchInProcess(string name, string rest, out string output, out bool success)
        {
            // Returns false when the registry is missing, the name is not registered or there is
            // no args factory, and the caller then falls back. Returns true once it has handled
            // the line, which includes a parse failure with success false.
            output = null;
            success = false;
            if (!ContainerProvider.TryResolve<ICoopCommandRegistry>(out ICoopCommandRegistry registry) || !registry.Contains(name))
                return false;

            if (!ContainerProvider.TryResolve<ICoopCommandArgsFactory>(out ICoopCommandArgsFactory args))
                return false;

            // An empty rest yields a single empty token.
            if (!args.TryFromConsoleTokens(rest.Split(' '), out ICoopCommandArgs parsed, out string error))
            {
                output = StringTable.CachedString705() + error;
                return true;
            }

            CoopCommandResult result = registry.ProcessCommand(name, parsed);
            output = result.Output;
            success = result.Succeeded;
            return true;
        }

        private static void Status()
        {
            CoopServerHost.ShowServerStatus();
            // Pending roster entries are reset after the status is shown. The command list follows
            // only while saving is allowed.
            PlayerRoster.ResetPending();
            if (CoopServerHost.IsSaveAllowed())
                WriteCommandList();
        }

        internal static void WriteReply(string reply)
        {
            // Every structured reply is a single line with the same prefix.
            Console.WriteLine(StringTable.CachedString706() + reply);
        }

        internal static void WriteStatusJson(string schema, string features, string reason)
        {
            StringBuilder sb = new(128);
            sb.Append(StringTable.CachedString707()).Append(EscapeJson(schema)).Append('"');
            // Optional fields are left out when null. A non-null value is escaped, and an empty
            // one becomes an empty string.
            if (features != null)
                sb.Append(StringTable.CachedString708()).Append(EscapeJson(features)).Append('"');
            if (reason != null)
                sb.Append(StringTable.CachedString709()).Append(EscapeJson(reason)).Append('"');
            sb.Append(StringTable.CachedString710()).Append(MachineReadable ? StringTable.CachedString540() : StringTable.CachedString539()).Append('}');
            WriteReply(sb.ToString());
        }

        /// <summary>Writes the command inventory as one structured reply.</summary>
		internal static void WriteCommandList()
		{
			StringBuilder sb = new(4096);
			sb.Append(StringTable.CachedString711());
			// These fixed verbs are written unescaped. The function names that follow are escaped.
			string[] named = { StringTable.CachedString483(), StringTable.CachedString675(), StringTable.CachedString670(), StringTable.CachedString676(), StringTable.CachedString674(), StringTable.CachedString671(), StringTable.CachedString669() };
			for (int i = 0; i < named.Length; i++)
			{
				if (i > 0)
					sb.Append(',');
				sb.Append('"').Append(named[i]).Append('"');
			}

			sb.Append(StringTable.CachedString712());
			try
			{
				bool first = true;
				// GetFunctionNames builds its whole list before this loop starts. If it throws, no
				// names are appended, but the array and the object are still closed.
				foreach (string name in GetFunctionNames())
				{
					if (!first)
						sb.Append(',');
					first = false;
					sb.Append('"').Append(EscapeJson(name)).Append('"');
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(StringTable.CachedString713() + e.Message);
			}

			sb.Append(StringTable.CachedString612());
			WriteReply(sb.ToString());
		}

		private static List<string> GetFunctionNames()
		{
			// Names that differ only by case count once, and the result comes out sorted the same
			// way.
			SortedSet<string> names = new(StringComparer.OrdinalIgnoreCase);

			// Reads a non-public static field by name. If it is missing or not an IDictionary, the
			// list is empty.
			if (typeof(CommandLineFunctionality)
				.GetField(StringTable.CachedString714(), BindingFlags.NonPublic | BindingFlags.Static)?
				.GetValue(null) is System.Collections.IDictionary functions)
			{
				// An empty table is filled first, and then the same dictionary object is
				// enumerated.
				if (functions.Count == 0)
					CommandLineFunctionality.CollectCommandLineFunctions();

				foreach (object key in functions.Keys)
				{
					if (key is string name && !string.IsNullOrEmpty(name))
						names.Add(name);
				}
			}

			return new List<string>(names);
		}

		internal static string EscapeJson(string value)
		{
			// Null and empty both give an empty string.
			if (string.IsNullOrEmpty(value))
				return string.Empty;

			StringBuilder sb = new(value.Length + 8);
			foreach (char c in value)
			{
				switch (c)
				{
					case '"':
						sb.Append(StringTable.CachedString544());
						continue;
					case '\\':
						sb.Append(StringTable.CachedString545());
						continue;
					case '\n':
						sb.Append(StringTable.CachedString546());
						continue;
					case '\r':
						sb.Append(StringTable.CachedString547());
						continue;
					case '\t':
						sb.Append(StringTable.CachedString548());
						continue;
					// \v and \f leave the switch and are escaped numerically below, because both
					// are below 0x20.
					case '\v':
					case '\f':
						break;
				}

				// The remaining control characters, U+2028 and U+2029 get a prefix plus their code
				// in the table's number format. Every other character is copied unchanged.
				if (c < 0x20 || c == 0x2028 || c == 0x2029)
					sb.Append(StringTable.CachedString549()).Append(((int)c).ToString(StringTable.CachedString550()));
				else
					sb.Append(c);
			}

			return sb.ToString();
		}
	}
}
