using System.Diagnostics;
using System.Linq;
using System.Text;
using BannerlordCoopServer.Tui;
using DedicatedServer;

namespace BannerlordCoopServer;

internal static class Program
{
    /// <summary>
    /// Volatile because the Ctrl+C handler sets it on another thread and the main thread reads it
    /// after WaitForExit.
    /// </summary>
    private static volatile bool _stopping;

    private static int Main(string[] args)
    {
        // Replaced before anything is written, so every line on a redirected stream is UTF-8.
        if (Console.IsOutputRedirected)
            Console.SetOut(Utf8Writer(Console.OpenStandardOutput()));
        if (Console.IsErrorRedirected)
            Console.SetError(Utf8Writer(Console.OpenStandardError()));

        Options options;
        try
        {
            options = Options.Parse(args);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"[BannerlordCoopServer] bad arguments: {e.Message}");
            Options.PrintUsage();
            // Launcher exit codes: 2 for bad arguments, 6 for EULA not accepted and 5 for engine
            // launch failure. Other codes come from LaunchPlan or the engine itself.
            return Fail(2);
        }

        if (options.ShowHelp)
        {
            Options.PrintUsage();
            return 0;
        }

        var plan = LaunchPlan.Resolve(options, out var exitCode);
        if (plan == null)
            return Fail(exitCode);

        if (!ServerEula.EnsureAccepted(plan.UserDir, Console.Out, options.AcceptEula))
            return Fail(6);

        plan.ApplyEnvironment(options);

        // Runs after the EULA check and before the engine starts, so the engine loads files that
        // no longer carry the mark.
        var unblocked = MarkOfTheWeb.Scrub(plan.Root, out var unblockFailures);
        if (unblocked > 0)
        {
            Console.WriteLine(
                $"[BannerlordCoopServer] removed Mark-of-the-Web from {unblocked} downloaded files "
                + "(Windows marks archive extracts as blocked)");
        }
        if (unblockFailures > 0)
        {
            Console.WriteLine(
                $"[BannerlordCoopServer] warning: could not unblock {unblockFailures} files; "
                + "if the server misbehaves, right-click them > Properties > Unblock");
        }

        if (!plan.SyncDevModule(out var syncCode))
            return Fail(syncCode);

        // Plain output whenever there is no console to draw on (GUI manager, systemd, redirected
        // stdout) or stdin is not a console.
        var plain = options.NoTui || Console.IsOutputRedirected
                    || Console.IsInputRedirected;
        if (plain)
            return RunPlain(plan, options);

        return BannerlordCoopServer.Tui.TuiRunner.Run(plan, options);
    }

    /// <summary>
    /// Non-interactive path: stream both pipes straight through and ride out engine exits.
    /// </summary>
    private static int RunPlain(LaunchPlan plan, Options opts)
    {
        // Null either when logging is off or when TryCreate failed. Every use below must tolerate
        // a missing log.
        var log = plan.LogEnabled ? LogFile.TryCreate(plan.UserDir) : null;

        // Launcher lines go to the console and the session log alike.
        void Line(string line)
        {
            Console.WriteLine(line);
            log?.WriteLine(line);
        }

        foreach (var b in plan.BannerLines(opts, log?.Path))
            Line(b);
        if (plan.WillBootstrapSave)
            Line($"[BannerlordCoopServer] save '{plan.SaveName}.sav' not present; a fresh sandbox will be created from {plan.BlankSave}");
        Line("");
        Line("Starting the native engine. The campaign takes ~30-60s to load and prints a");
        Line("lot of engine diagnostics along the way — that is normal, not an error. The");
        Line("server is READY when you see:  [DedicatedServer] SERVING");
        Line("Type 'help' + Enter for server commands. Press Ctrl+C to stop.");
        Line("");

        Process child;
        try
        {
            child = Process.Start(plan.BuildStartInfo(opts, false, log?.Path))!;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"[BannerlordCoopServer] FATAL: could not launch the engine: {e.Message}");
            Console.Error.WriteLine($"  Tried: {plan.Dotnet}");
            log?.Dispose();
            return Fail(5);
        }

        var outPump = StartPump(child.StandardOutput, Console.Out, log);
        var errPump = StartPump(child.StandardError, Console.Error, log);

        if (opts.PipeInput)
            ForwardedInput.Start(child, Console.In);

        // Ctrl+C marks the stop as intended and kills the engine; so does the launcher's own exit.
        Console.CancelKeyPress += (_, e) =>
        {
            // Cancelling keeps the launcher alive, so it can wait for the engine and return its
            // exit code instead of dying first.
            e.Cancel = true;
            _stopping = true;
            Console.WriteLine();
            Console.WriteLine("[BannerlordCoopServer] stopping server…");
            log?.WriteLine("[BannerlordCoopServer] stopping server (Ctrl+C)");
            TryKill(child);
        };
        // Covers launcher exits other than Ctrl+C, so the engine is not left running on its own.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => TryKill(child);

        child.WaitForExit();
        // Joined after the engine exits so trailing buffered output still reaches the console and
        // log. The 3 s cap keeps a pipe held open elsewhere from blocking exit.
        outPump.Join(3000);
        errPump.Join(3000);
        var code = child.ExitCode;
        log?.WriteLine($"[BannerlordCoopServer] engine exited with code {code}");

        // A nonzero code after Ctrl+C comes from our own kill, so no crash report is shown.
        if (code != 0 && !_stopping)
        {
            Console.Error.WriteLine();
            Console.Error.WriteLine($"[BannerlordCoopServer] the server exited unexpectedly (code {code}).");
            Console.Error.WriteLine($"  The full session log is at: {log?.Path ?? "(log file disabled)"}");
            Console.Error.WriteLine("  Add --trace for MonoMod + crash-dump diagnostics.");
            foreach (var hint in ExitCodeHints.Get(code))
            {
                Console.Error.WriteLine($"  {hint}");
                log?.WriteLine($"[launcher] {hint}");
            }
            log?.Dispose();
            PauseIfInteractive();
            return code;
        }

        log?.Dispose();
        return code;
    }

    /// <summary>
    /// UTF-8 without a BOM, not the console's OutputEncoding: when stdout is a pipe no code page
    /// applies.
    /// </summary>
    internal static TextWriter Utf8Writer(Stream stream) =>
        TextWriter.Synchronized(new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true });

    // The pumps hold the streams open until the engine is actually gone, so nothing is lost on exit.
    // Background threads do not keep the process alive, so a stubborn native hang can never wedge
    // the launcher — it gives up on the pump after 3 s and propagates the exit.
    internal static Thread StartPump(StreamReader from, TextWriter echo, LogFile? log)
    {
        var t = new Thread(() =>
        {
            try
            {
                string? line;
                var stamp = new SessionLogLine();
                while ((line = from.ReadLine()) != null)
                {
                    // Echoed before logging, so the console shows a line even if the log has
                    // stopped.
                    echo.WriteLine(line);
                    log?.WriteLine(stamp.ForLog(line));
                }
            }
            catch
            {
                // Broken pipe during shutdown; nothing useful to do.
            }
        })
        { IsBackground = true };
        t.Start();
        return t;
    }

    private static int Fail(int code)
    {
        PauseIfInteractive();
        return code;
    }

    private static void PauseIfInteractive()
    {
        // Never block headless use (systemd, CI, piped output).
        if (Console.IsInputRedirected || Console.IsOutputRedirected)
            return;
        try
        {
            Console.Error.WriteLine();
            Console.Error.WriteLine("Press any key to close…");
            Console.ReadKey(true);
        }
        catch
        {
            // No console attached.
        }
    }

    internal static void TryKill(Process? p)
    {
        // The tree kill also ends processes the engine started. The catch covers the engine
        // exiting between the HasExited check and Kill.
        try { if (p != null && !p.HasExited) p.Kill(entireProcessTree: true); } catch { }
    }
}
