/*
 * Turns the launcher's command line into one Options object and prints its help text. Parse walks
 * the arguments left to right, matches each switch case-insensitively, and lets RequireValue take
 * the next argument as that switch's value by advancing the loop's own index. Any unknown switch,
 * missing value, unparsable port or malformed run token throws ArgumentException (or int.Parse's
 * own exception), so Parse returns a complete Options or nothing. Setters are private: only Parse
 * fills the properties, and a switch that is never given keeps its default.
 */
using BannerlordCoopServer.Tui;

namespace BannerlordCoopServer;

internal sealed class Options
{
    /// <summary>
    /// Defaults to 7210 when no -p or --port is given; per the usage text this is the engine's
    /// custom-server port, not the UDP port clients join.
    /// </summary>
    public int Port { get; private set; } = 7210;
    public string Region { get; private set; } = "EU";

    public string? DataDir { get; private set; }
    public bool AcceptEula { get; private set; }

    public bool Trace { get; private set; }
    public bool NoTui { get; private set; }

    /// <summary>
    /// Parse sets this together with NoTui, so PipeInput true always means plain output.
    /// </summary>
    public bool PipeInput { get; private set; }

    public bool NoWatchdog { get; private set; }
    public bool ShowHelp { get; private set; }
    public string? LiveTestRunToken { get; private set; }

    // Host-spawn mode: with /coopsave present this launcher is the in-game Host button's server.
    // No user ever types these — the game spawns them. They override server-config.json for
    // this run.
    public string? HostSpawnSave { get; private set; }
    public string? HostSpawnOwnerPid { get; private set; }
    public string? HostSpawnPassword { get; private set; }
    public string? HostSpawnVisibility { get; private set; }

    /// <summary>
    /// Keyed on /coopsave alone: /coopowner, /cooppassword or /coopvisibility given without it are
    /// still stored, but this stays false.
    /// </summary>
    public bool IsHostSpawn => HostSpawnSave != null;

    public static Options Parse(string[] args)
    {
        var o = new Options();
        for (var i = 0; i < args.Length; i++)
        {
            // Only the switch is lowercased; values are kept as typed. A repeated switch
            // overwrites the earlier one, so "-p 1 -p 2" leaves Port at 2.
            switch (args[i].ToLowerInvariant())
            {
                case "-h" or "/?" or "--help":
                    o.ShowHelp = true;
                    break;
                case "-p" or "--port":
                    // int.Parse accepts any Int32 text, including "0" or "-5"; "abc" throws
                    // FormatException and "99999999999" throws OverflowException, both of which
                    // escape Parse to its caller.
                    o.Port = int.Parse(RequireValue(args, ref i));
                    break;
                case "--region":
                    o.Region = RequireValue(args, ref i);
                    break;
                case "--data-dir":
                    o.DataDir = RequireValue(args, ref i);
                    break;
                case "--accept-eula":
                    o.AcceptEula = true;
                    break;
                case "--trace":
                    o.Trace = true;
                    break;
                case "--no-tui":
                    o.NoTui = true;
                    break;
                case "--pipe-input":
                    // The GUI server manager: plain output (it is not a console host) with the
                    // engine's stdin wired through for `save`/`quit`.
                    o.PipeInput = true;
                    o.NoTui = true;
                    break;
                case "--no-watchdog":
                    o.NoWatchdog = true;
                    break;
                case "--coop-test-run":
                    o.LiveTestRunToken = RequireValue(args, ref i);
                    // Validated right after it is read, so a bad token fails the whole parse
                    // instead of being stored.
                    if (!IsValidRunToken(o.LiveTestRunToken))
                    {
                        throw new ArgumentException(
                            "--coop-test-run must contain 1-64 letters, digits, underscores, or hyphens");
                    }
                    break;
                case "/coopsave":
                    o.HostSpawnSave = RequireValue(args, ref i);
                    break;
                case "/coopowner":
                    o.HostSpawnOwnerPid = RequireValue(args, ref i);
                    break;
                case "/cooppassword":
                    o.HostSpawnPassword = RequireValue(args, ref i);
                    break;
                case "/coopvisibility":
                    o.HostSpawnVisibility = RequireValue(args, ref i);
                    break;
                // Values consumed by RequireValue are skipped, so only stray words land here; a
                // bare "7210" without -p fails as an unknown option.
                default:
                    throw new ArgumentException(
                        $"unknown option: {args[i]} (server settings live in server-config.json in the data directory)");
            }
        }
        return o;
    }

    /// <summary>
    /// Advances i onto the value so the loop's i++ moves past it. For ["-p","8000"] at i = 0: 1
    /// &lt; 2, i becomes 1 and "8000" is returned; the loop then stops at i = 2. For ["-p"] alone,
    /// 1 &gt;= 1 throws "missing value after -p". The next argument is taken whatever it is, so
    /// ["--region","--trace"] sets Region to "--trace".
    /// </summary>
    private static string RequireValue(string[] args, ref int i)
    {
        if (i + 1 >= args.Length)
            throw new ArgumentException($"missing value after {args[i]}");
        return args[++i];
    }

    /// <summary>
    /// Accepts 1 to 64 characters. Empty, whitespace-only or 65-character values fail before the
    /// loop. char.IsLetterOrDigit accepts any Unicode letter or digit, so "run_01-a" and "é1" pass
    /// while "run.1" fails on the dot.
    /// </summary>
    private static bool IsValidRunToken(string value)
    {
        if (string.IsNullOrWhiteSpace(value) || value.Length > 64)
            return false;
        foreach (var character in value)
        {
            if (!char.IsLetterOrDigit(character) && character != '-' && character != '_')
                return false;
        }
        return true;
    }

    /// <summary>
    /// Writes to standard output only. Main calls it for --help and again after a bad-arguments
    /// error, so the same text follows the error message.
    /// </summary>
    public static void PrintUsage()
    {
        Console.WriteLine("Bannerlord Coop — Dedicated Server");
        Console.WriteLine();
        Console.WriteLine("Usage: BannerlordCoopServer.exe [options]");
        Console.WriteLine();
        Console.WriteLine("  -p, --port <n>       port the ENGINE is started as a custom server on");
        Console.WriteLine("                       (default: 7210) — NOT the port players connect to");
        Console.WriteLine("  --region <r>         region code                 (default: EU)");
        Console.WriteLine("  --data-dir <path>    where this server keeps EVERYTHING it owns —");
        Console.WriteLine("                       server-config.json, Game Saves\\, logs\\. Relative paths");
        Console.WriteLine("                       resolve against this exe's folder. Default:");
        Console.WriteLine("                       Documents\\Mount and Blade II Bannerlord\\CoopData\\DedicatedServer");
        Console.WriteLine("  --accept-eula        accept bundled EULA + LICENSE and persist eula=true;");
        Console.WriteLine("                       unattended alternative: DS_ACCEPT_EULA=true");
        Console.WriteLine("  --trace              enable MonoMod + crash-dump diagnostics");
        Console.WriteLine("  --no-tui             plain console output (no log/players/command panes);");
        Console.WriteLine("                       automatic when stdout or stdin is redirected");
        Console.WriteLine("  --pipe-input         plain output with stdin forwarded to the engine (GUI manager)");
        Console.WriteLine("  --no-watchdog        skip the engine's Watchdog.exe crash collector; it holds");
        Console.WriteLine("                       the process's one debugger slot, so use this to attach a");
        Console.WriteLine("                       debugger to the engine (crash dumps are not written)");
        Console.WriteLine("  --coop-test-run <id> enable the local live-test control pipe for this run");
        Console.WriteLine("  -h, --help           show this help");
        Console.WriteLine();
        Console.WriteLine("  /coopsave <name>     host this save from the GAME's own save folder — the");
        Console.WriteLine("                       in-game Host button spawns the server this way; with it,");
        Console.WriteLine("                       /coopowner <pid>, /cooppassword <pw> and");
        Console.WriteLine("                       /coopvisibility <public|friends_only|none> override");
        Console.WriteLine("                       server-config.json for the run");
        Console.WriteLine();
        Console.WriteLine("Server settings — which save to host (saveName), autosave cadence");
        Console.WriteLine("(autosaveMinutes), a password, the UDP join port (port), Steam");
        Console.WriteLine("discoverability (steam), extra mods from engine\\Modules (modules) and");
        Console.WriteLine("trace toggles — live in server-config.json");
        Console.WriteLine("INSIDE the data directory (created there on first run; comments allowed).");
        Console.WriteLine("The banner's \"conf :\" line is the file in use. Edit + restart to apply.");
        Console.WriteLine();
        Console.WriteLine("Dev: a \"devModuleRoot\" path in server-config.json re-stages Modules\\Coop");
        Console.WriteLine("from that locally built client Coop module before every boot (dev builds");
        Console.WriteLine("only — release builds refuse non-official modules with exit code 4).");
        Console.WriteLine();
        Console.WriteLine("Coop clients join on the UDP port in server-config.json (default 4200).");
        Console.WriteLine("The data directory is outside this folder,");
        Console.WriteLine("so reinstalling the server never touches a world or a setting; gameplay");
        Console.WriteLine("settings (mod-config.json) sit one level up in CoopData\\, shared with");
        Console.WriteLine("player-hosted co-op sessions on this account.");
    }
}
