/*
 * Creates the session log file only when the plan enables it, builds the child from the plan's
 * start info, and puts the UI on screen before the engine starts. Terminal.Gui's event loop then
 * runs until the UI closes, and the stop handling and output draining run after it. If the launch
 * fails, the UI is shut down first and the method returns exit code 5.
 */
using System;
using System.Threading;
using Terminal.Gui;

namespace BannerlordCoopServer.Tui
{
    /// <summary>
    /// Runs the engine under the text UI and returns the launcher's exit code.
    /// After the UI closes, a still running engine is asked to stop, given up
    /// to 35 seconds, and then killed.
    /// </summary>
    internal static class TuiRunner
    {
        public static int Run(LaunchPlan plan, Options opts)
        {
            LogFile logFile = plan.LogEnabled ? LogFile.TryCreate(plan.UserDir) : null;
            var child = new ChildServer(plan.BuildStartInfo(opts, true, logFile?.Path), logFile);

            Application.Init();
            try
            {
                var app = new TuiApp(child, plan, opts, logFile);
                app.Build(Application.Top);
                try
                {
                    child.Start();
                }
                catch (Exception ex)
                {
                    // The UI is shut down before writing to Console.Error, so the message reaches
                    // the restored console instead of landing under the text UI.
                    Application.Shutdown();
                    Console.Error.WriteLine("[BannerlordCoopServer] FATAL: could not launch the engine: " + ex.Message);
                    Console.Error.WriteLine("  Tried: " + plan.Dotnet);
                    logFile?.Dispose();
                    return 5;
                }
                Application.Run();
            }
            finally
            {
                Application.Shutdown();
            }

            if (!child.HasExited)
            {
                child.RequestStop();
                // 70 polls of 500 ms give the 35 second bound, which is longer than the child's
                // own 30 second stop watchdog; ForceKill then covers an engine that is still
                // alive.
                for (int i = 0; i < 70 && !child.HasExited; i++)
                {
                    Thread.Sleep(500);
                }
                child.ForceKill();
            }

            // The reader threads get up to 3 s in total to drain, so the last engine lines reach
            // the log file before it is disposed.
            child.WaitForOutput(3000);
            // An operator stop always reports 0 to the caller, but the log line below still
            // records the engine's real exit code.
            int exitCode = child.StopRequested ? 0 : child.ExitCode;
            logFile?.WriteLine("[BannerlordCoopServer] session ended (exit " + child.ExitCode
                + (child.StopRequested ? ", operator stop" : "") + ")");
            logFile?.Dispose();
            return exitCode;
        }
    }
}
