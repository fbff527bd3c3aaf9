/*
 * Requires acceptance of the server terms before startup. The terms are two embedded resources
 * joined and normalized into one text. Their SHA-256 hash goes into a marker file in the data
 * directory, so any change to the text makes earlier acceptances invalid. RunAcceptanceFlow first
 * looks for a valid record with the current hash; failing that, it prints the terms and takes
 * acceptance from a flag, an environment value or an interactive answer. It then writes the record
 * through a temporary file and a move. Expected file-system and resource errors give false rather
 * than an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Localization;

namespace DedicatedServer
{
    /// <summary>
    /// EULA gate for a headless server. A refusal is reported by returning <c>false</c>;
    /// <see cref="RequiredExitCode"/> lets a supervisor tell "not yet accepted" apart from a crash.
    /// Accepting is recorded in the data directory.
    /// </summary>
    public static class ServerEula
    {
        /// <summary>Process exit code when the EULA has not been accepted.</summary>
        public const int RequiredExitCode = 6;

        /// <summary>Environment variable accepted in addition to the CLI flags.</summary>
        public const string AcceptanceEnvironmentVariable = "DS_ACCEPT_EULA";

        /// <summary>
        /// Rebuilt from the resources on every read, Sha256 included.
        /// </summary>
        public static string Terms
        {
            get
            {
                return ComposeTerms(ReadResource(StringTable.CachedString715()), ReadResource(StringTable.CachedString716()));
            }
        }

        /// <summary>
        /// A missing resource throws InvalidOperationException, which RunAcceptanceFlow catches and
        /// turns into false.
        /// </summary>
        private static string ReadResource(string name)
        {
            using Stream stream = typeof(ServerEula).Assembly.GetManifestResourceStream(name)
                             ?? throw new InvalidOperationException(StringTable.CachedString717() + name);
            using StreamReader reader = new(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        internal static string ComposeTerms(string first, string second)
        {
            // The two replacements apply in order to the whole joined text. Changing the separator
            // or the replacements changes the hash and invalidates existing records.
            return (first + StringTable.CachedString718() + second).Replace(StringTable.CachedString719(), StringTable.CachedString720()).Replace(StringTable.CachedString721(), StringTable.CachedString720());
        }

        public static string Sha256
        {
            get { return ComputeSha256(Terms); }
        }

        internal static string ComputeSha256(string text)
        {
            using SHA256 sha = SHA256.Create();
            // Hashes the UTF-8 bytes and gives 64 lowercase hex characters. ToHexString returns
            // uppercase, so the result is lowercased to match records.
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        /// <summary>
        /// Returns <c>true</c> when the terms are accepted. When no acceptance is on file the terms are
        /// printed and an acceptance is recorded when given by flag, by environment variable or, when the
        /// console is not redirected, by the operator's answer; otherwise <c>false</c> is returned.
        /// </summary>
        public static bool EnsureAccepted(string dataDirectory, TextWriter log, bool acceptEula = false)
        {
            // Input counts as interactive only when the console is not redirected. The environment
            // value is read under a name taken from the string table.
            return RunAcceptanceFlow(dataDirectory, log, Console.In, !Console.IsInputRedirected, acceptEula, Environment.GetEnvironmentVariable(StringTable.CachedString722()));
        }

        /// <summary>
        /// Whether <paramref name="args"/> carries the command-line acceptance flag; options that take
        /// values are skipped together with their values.
        /// </summary>
        public static bool HasAcceptanceArgument(string[] args)
        {
            // Options are compared in lowercase. One option skips the next three arguments and
            // several others skip one, so a flag that appears as another option's value is not
            // counted. Example: for a three-value option at index 0 and the flag at index 4, the
            // index moves to 3 and then to 4, where the flag is found.
            for (int index = 0; index < args.Length; index++)
            {
                string arg = args[index].ToLowerInvariant();
                if (arg == StringTable.CachedString726())
                    return true;

                if (arg == StringTable.CachedString730())
                {
                    index += 3;
                    continue;
                }

                if (arg == StringTable.CachedString723() || arg == StringTable.CachedString724()
                    || arg == StringTable.CachedString725() || arg == StringTable.CachedString727()
                    || arg == StringTable.CachedString728() || arg == StringTable.CachedString729()
                    || arg == StringTable.CachedString480())
                    index++;
            }

            return false;
        }

        internal static bool RunAcceptanceFlow(string dataDirectory, TextWriter log, TextReader input, bool interactive, bool acceptEula, string environmentValue)
        {
            // Starts as the raw directory so an error message still has a path if GetFullPath
            // throws. The stage text in that message changes once writing begins.
            string markerPath = dataDirectory;
            string stage = StringTable.CachedString731();
            try
            {
                string directory = Path.GetFullPath(dataDirectory);
                markerPath = Path.Combine(directory, StringTable.CachedString732());

                string? recorded = null;
                // A missing file or directory just means no record. Other read errors reach the
                // outer catch and give false.
                try { recorded = File.ReadAllText(markerPath); }
                catch (FileNotFoundException) { }
                catch (DirectoryNotFoundException) { }

                if (recorded != null && IsAcceptanceRecorded(recorded))
                {
                    log.WriteLine(StringTable.CachedString733());
                    return true;
                }

                // The terms are printed whenever no valid record exists, even when a flag already
                // accepts them.
                log.WriteLine(Terms);
                log.WriteLine(StringTable.CachedString734() + markerPath);
                log.WriteLine(StringTable.CachedString735());
                log.WriteLine(StringTable.CachedString736());

                // The flag, or an environment value equal case-insensitively to the same table
                // value that IsAcceptanceRecorded requires exactly.
                bool accepted = acceptEula || string.Equals(environmentValue, StringTable.CachedString540(), StringComparison.OrdinalIgnoreCase);
                if (!accepted && interactive)
                {
                    log.WriteLine(StringTable.CachedString737());
                    log.Flush();
                    // If input ends, the answer is null and the terms are not accepted. Two
                    // answers are accepted, ignoring case.
                    string? answer = input.ReadLine()?.Trim();
                    accepted = string.Equals(answer, StringTable.CachedString738(), StringComparison.OrdinalIgnoreCase)
                         || string.Equals(answer, StringTable.CachedString739(), StringComparison.OrdinalIgnoreCase);
                }

                // On refusal nothing is written. Non-interactive runs get one extra line.
                if (!accepted)
                {
                    log.WriteLine(StringTable.CachedString740());
                    if (!interactive)
                        log.WriteLine(StringTable.CachedString741());
                    log.WriteLine(StringTable.CachedString742());
                    log.WriteLine(StringTable.CachedString743());
                    return false;
                }

                stage = StringTable.CachedString744();

                Directory.CreateDirectory(directory);
                // Writes to a uniquely named temporary file opened with CreateNew, so the write
                // fails rather than reuse an existing file.
                string tempPath = markerPath + StringTable.Text009() + Guid.NewGuid().ToString(StringTable.CachedString745()) + StringTable.CachedString746();
                try
                {
                    using (FileStream stream = new(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        // leaveOpen lets disposing the writer push its text into the stream
                        // without closing it, so Flush(flushToDisk: true) can still run.
                        using (StreamWriter writer = new(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), 1024, leaveOpen: true))
                        {
                            writer.WriteLine(StringTable.CachedString747());
                            writer.WriteLine(StringTable.GetString748());
                            writer.WriteLine(StringTable.GetString749());
                            writer.WriteLine(StringTable.GetString750() + Sha256);
                            writer.WriteLine(StringTable.GetString751());
                        }

                        stream.Flush(flushToDisk: true);
                    }

                    // The move replaces the marker in one step, so a reader sees either the old
                    // file or the complete new one.
                    File.Move(tempPath, markerPath, overwrite: true);
                }
                finally
                {
                    // Removes the temporary file when the write or the move failed.
                    if (File.Exists(tempPath))
                        File.Delete(tempPath);
                }

                log.WriteLine(StringTable.GetString752() + markerPath);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException || ex is System.Security.SecurityException || ex is InvalidOperationException)
            {
                // Only the listed exception types turn into false with the stage and path. Any
                // other exception propagates.
                log.WriteLine(StringTable.GetString753() + stage + StringTable.GetString754() + markerPath + StringTable.GetString755() + ex.Message);
                return false;
            }
        }

        internal static bool IsAcceptanceRecorded(string text)
        {
            string? accepted, hash;
            // Both the accepted value and the hash must match exactly. A hash recorded in
            // uppercase does not match.
            return TryParseRecord(text, out accepted, out hash) && accepted == StringTable.CachedString540() && hash == Sha256;
        }

        private static bool TryParseRecord(string text, out string? accepted, out string? hash)
        {
            accepted = null;
            hash = null;
            using StringReader reader = new(text);
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines with a given prefix are skipped.
                if (line.Length == 0 || line.StartsWith(StringTable.GetString756(), StringComparison.Ordinal))
                    continue;

                int separator = line.IndexOf('=');
                // A line without '=', or starting with it, voids the record. Example: "=x" has its
                // separator at 0.
                if (separator < 1) return false;

                // Keys and values are trimmed, so "key = value" reads as key "key" and value
                // "value".
                string key = line.Substring(0, separator).Trim();
                string value = line.Substring(separator + 1).Trim();
                if (key == StringTable.GetString757())
                {
                    // A repeated key, or any key other than the two known ones, voids the whole
                    // record.
                    if (accepted != null) return false;
                    accepted = value;
                    continue;
                }

                if (key == StringTable.GetString758())
                {
                    if (hash != null) return false;
                    hash = value;
                    continue;
                }

                return false;
            }

            // Both keys must be present.
            return accepted != null && hash != null;
        }
    }
}
