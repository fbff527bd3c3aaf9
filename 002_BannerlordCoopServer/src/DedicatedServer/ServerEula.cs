/*
 * Gates server startup on acceptance of bundled terms. The terms are two embedded resources joined
 * with a separator and newline-normalized, and their lowercase SHA-256 ties the on-disk eula.txt
 * marker to that exact text. EnsureAccepted first checks the marker; if it does not parse as
 * accepted for the current hash, it prints the terms and takes acceptance from a flag, an
 * environment value or a y/yes prompt, then writes a fresh marker through a temporary file. A
 * refusal or any handled filesystem failure returns false, and the caller exits with code 6.
 */
using System.Security.Cryptography;
using System.Text;

namespace DedicatedServer;

/// <summary>Bundled EULA/license terms and the local acceptance marker.</summary>
public static class ServerEula
{
    /// <summary>Process exit code for declined/missing acceptance.</summary>
    public const int RequiredExitCode = 6;

    /// <summary>Optional noninteractive acceptance.</summary>
    public const string AcceptanceEnvironmentVariable = "DS_ACCEPT_EULA";

    /// <summary>Exact terms presented for acceptance.</summary>
    public static string Terms => CombineTerms(
        ReadResource("DedicatedServer.EULA.txt"),
        ReadResource("DedicatedServer.LICENSE.txt"));

    /// <summary>
    /// A missing resource throws InvalidOperationException; inside EnsureAccepted both Terms and
    /// Sha256 are reached within the try, so this ends as a false result rather than a crash.
    /// </summary>
    private static string ReadResource(string name)
    {
        using Stream resource = typeof(ServerEula).Assembly.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"Bundled server terms are missing: {name}");
        using StreamReader reader = new(resource, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// CRLF is replaced before lone CR, so "a\r\nb" becomes "a\nb" rather than "a\n\nb"; the hash
    /// therefore does not depend on the resource files' line endings.
    /// </summary>
    internal static string CombineTerms(string eula, string license) =>
        (eula + "\n\n--- ACCOMPANYING LICENSE.txt ---\n\n" + license)
            .Replace("\r\n", "\n")
            .Replace("\r", "\n");

    /// <summary>Lowercase hex SHA-256 of the UTF-8 terms above.</summary>
    public static string Sha256 => ComputeSha256(Terms);

    /// <summary>
    /// Convert.ToHexString yields uppercase, so the result is lowered to match the lowercase value
    /// written into the marker and compared by IsAccepted.
    /// </summary>
    internal static string ComputeSha256(string terms)
    {
        using SHA256 sha = SHA256.Create();
        return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(terms))).ToLowerInvariant();
    }

    /// <summary>Blocks until local acceptance is present or can be written. Returns false on exit-6 paths.</summary>
    public static bool EnsureAccepted(string dataDirectory, TextWriter log, bool acceptEula = false) =>
        EnsureAccepted(dataDirectory, log, Console.In, !Console.IsInputRedirected, acceptEula,
            Environment.GetEnvironmentVariable(AcceptanceEnvironmentVariable));

    /// <summary>True when the command line explicitly carries acceptance.</summary>
    public static bool HasAcceptanceArgument(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i].ToLowerInvariant())
            {
                case "/coopsave":
                case "/coopowner":
                case "/cooppassword":
                case "/coopvisibility":
                case "--coop-test-run":
                case "/cooptestrun":
                case "/cooptestlog":
                    i++; // every value option above consumes exactly one argument
                    break;
                case "/dedicatedcustomserver":
                    // This option is followed by three values; skipping them, like the single
                    // values above, means a value that happens to read "--accept-eula" is not
                    // taken as acceptance, e.g. ["/coopsave", "--accept-eula"] returns false.
                    i += 3;
                    break;
                case "--accept-eula":
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Input, interactivity and the environment value are passed in so the whole flow can run
    /// without the real console or process environment.
    /// </summary>
    internal static bool EnsureAccepted(string dataDirectory, TextWriter log, TextReader input,
        bool interactive, bool acceptEula, string? environmentValue)
    {
        // Every filesystem failure below returns false (exit 6); never start with unsaved acceptance.
        string eulaPath = dataDirectory;
        string phase = "verify";
        try
        {
            string directory = Path.GetFullPath(dataDirectory);
            eulaPath = Path.Combine(directory, "eula.txt");
            // Stays null only for a missing file or folder; any other read error goes to the outer
            // catch and returns false.
            string? text = null;
            try
            {
                text = File.ReadAllText(eulaPath);
            }
            // A missing file or folder means not yet accepted.
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }

            // A marker written for different terms carries another hash and fails here, so changed
            // terms are shown and accepted again.
            if (text != null && IsAccepted(text))
            {
                log.WriteLine("[DedicatedServer] EULA accepted locally.");
                return true;
            }

            log.WriteLine(Terms);
            log.WriteLine("Acceptance file: " + eulaPath);
            log.WriteLine("Accept only if you agree to both documents and have authority to accept.");
            log.WriteLine("This writes eula=true on your behalf; acceptance is not commercial authorization.");

            // Only the exact text "true" in any case counts from the environment; values such as
            // "1" or "yes" do not.
            bool accepted = acceptEula
                || string.Equals(environmentValue, "true", StringComparison.OrdinalIgnoreCase);
            if (!accepted && interactive)
            {
                log.WriteLine("Accept the EULA? [y/N]");
                log.Flush();
                // End of input gives null, which matches neither answer and so counts as a
                // refusal.
                string? reply = input.ReadLine()?.Trim();
                accepted = string.Equals(reply, "y", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(reply, "yes", StringComparison.OrdinalIgnoreCase);
            }
            if (!accepted)
            {
                log.WriteLine($"[DedicatedServer] EULA acceptance required; server will not start (exit {RequiredExitCode}).");
                if (!interactive) log.WriteLine("Standard input is noninteractive; no prompt was attempted.");
                log.WriteLine("Run in an interactive terminal, or, after reviewing the terms, explicitly use");
                log.WriteLine("--accept-eula or DS_ACCEPT_EULA=true to accept and persist them.");
                return false;
            }

            phase = "persist";
            Directory.CreateDirectory(directory);
            string marker =
                "# Read EULA.md and LICENSE.txt packaged with the server before accepting." + Environment.NewLine
                + "# Community hosting only; commercial hosting requires separate written authorization." + Environment.NewLine
                + "# Set eula=true only if you agree and have authority to accept." + Environment.NewLine
                + "eula-sha256=" + Sha256 + Environment.NewLine
                + "eula=true" + Environment.NewLine;
            // A GUID-based name with FileMode.CreateNew keeps concurrent writers from sharing or
            // overwriting one temporary file.
            string temporaryPath = eulaPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (FileStream stream = new(temporaryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new(stream, new UTF8Encoding(false), 1024, leaveOpen: true))
                {
                    writer.Write(marker);
                    writer.Flush();
                    stream.Flush(true); // marker durable, then publish atomically
                }
                // Overwrite is allowed so a stale or rejected eula.txt is replaced by the new
                // marker.
                File.Move(temporaryPath, eulaPath, true);
            }
            finally
            {
                // The temporary file still exists only when writing or the move failed, so a
                // successful publish leaves nothing to delete.
                if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or ArgumentException or NotSupportedException or System.Security.SecurityException or InvalidOperationException)
        {
            log.WriteLine($"[DedicatedServer] Cannot {phase} EULA acceptance at {eulaPath}; server will not start (exit {RequiredExitCode}): {ex.Message}");
            return false;
        }

        log.WriteLine("[DedicatedServer] EULA acceptance saved to: " + eulaPath);
        return true;
    }

    /// <summary>Exactly one eula and eula-sha256 key; comments/blanks only otherwise.</summary>
    internal static bool IsAccepted(string text)
    {
        // Sha256 re-reads and rehashes the terms on every call. The value must be exactly "true";
        // "True" fails.
        return TryParse(text, out string? accepted, out string? sha)
            && accepted == "true"
            && sha == Sha256;
    }

    private static bool TryParse(string text, out string? accepted, out string? sha)
    {
        accepted = null;
        sha = null;
        using StringReader reader = new(text);
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
            int split = line.IndexOf('=');
            // A line with no '=' (-1) or an empty key (0) rejects the whole file.
            if (split < 1) return false;
            string key = line[..split].Trim();
            string value = line[(split + 1)..].Trim();
            // Keys are case-sensitive: "EULA=true" hits the default branch and rejects the file.
            switch (key)
            {
                // A second eula or eula-sha256 line fails its guard and falls to the default
                // branch, so duplicates reject the file.
                case "eula" when accepted == null: accepted = value; break;
                case "eula-sha256" when sha == null: sha = value; break;
                default: return false;
            }
        }

        // Both keys must appear; a file with only comments and blank lines is not accepted.
        return accepted != null && sha != null;
    }
}
