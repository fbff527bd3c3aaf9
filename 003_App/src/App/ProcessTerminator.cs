/*
 * Ends the server process with a given exit code and guards against the normal exit stalling.
 * Shutdown prints an uptime report, then ShutdownCore flushes both console streams, starts a
 * background watchdog thread and calls Environment.Exit. If the process is still alive after
 * ForceExitDelay of 5 seconds, the watchdog runs an OS-specific strategy: on Windows a
 * Process.Kill, elsewhere libc _exit with Process.Kill as fallback.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using App.Checks;

namespace App
{
    internal static class ExitScheduler
    {
        internal static readonly TimeSpan ForceExitDelay = TimeSpan.FromSeconds(5.0);

        internal static void Shutdown(int exitCode)
        {
            UptimeReporter.Instance().WriteReport(Console.Out, exitCode, UptimeReporter.GetProcessUptime());
            ShutdownCore(exitCode, Environment.Exit, ExitStrategyFactory.Create(), ForceExitDelay);
        }

        /// <summary>
        /// The exit delegate, fallback strategy and delay are parameters, so callers can supply
        /// their own instead of Environment.Exit and the OS strategy.
        /// </summary>
        internal static void ShutdownCore(int exitCode, Action<int> exit, IProgressReporter fallback, TimeSpan delay)
        {
            Console.Out.Flush();
            Console.Error.Flush();
            // The watchdog must start before exit because Environment.Exit does not return.
            StartWatchdog(exitCode, fallback, delay);
            exit(exitCode);
        }

        private static void StartWatchdog(int exitCode, IProgressReporter strategy, TimeSpan delay)
        {
            new Thread(() =>
            {
                Thread.Sleep(delay);
                strategy.Report(exitCode);
            })
            {
                // A background thread does not keep the process alive, so if the normal exit
                // finishes within the delay the watchdog never fires.
                IsBackground = true,
                Name = "ServerProcessTerminationWatchdog"
            }.Start();
        }
    }
}

namespace App.Checks
{
    internal sealed class ProcessKillExit : IProgressReporter
    {
        public void Report(int exitCode)
        {
            try
            {
                // The exit code is ignored: a killed process does not report it. Any exception is
                // swallowed so the watchdog thread ends quietly.
                Process.GetCurrentProcess().Kill();
            }
            catch
            {
            }
        }
    }

    internal sealed class NativeExitWithFallback : IProgressReporter
    {
        private readonly Action<int> exitAction;

        private readonly IProgressReporter fallback;

        internal NativeExitWithFallback()
            : this(NativeExit, new ProcessKillExit())
        {
        }

        internal NativeExitWithFallback(Action<int> exit, IProgressReporter fallbackStrategy)
        {
            exitAction = exit;
            fallback = fallbackStrategy;
        }

        /// <summary>
        /// _exit ends the process at once with the given status, without running managed shutdown
        /// code.
        /// </summary>
        [DllImport("libc", EntryPoint = "_exit")]
        private static extern void NativeExit(int status);

        public void Report(int exitCode)
        {
            try
            {
                exitAction(exitCode);
            }
            catch (Exception)
            {
                // If the native call throws, for example when libc cannot be loaded, the process
                // is killed instead.
                fallback.Report(exitCode);
            }
        }
    }
}

namespace App
{
    internal static class ExitStrategyFactory
    {
        internal static IProgressReporter Create() => CreateForOs(RuntimeInformation.IsOSPlatform(OSPlatform.Windows));

        /// <summary>
        /// Windows gets ProcessKillExit; Linux and other systems get NativeExitWithFallback, which
        /// falls back to ProcessKillExit.
        /// </summary>
        internal static IProgressReporter CreateForOs(bool isWindows) => isWindows ? ((IProgressReporter)new ProcessKillExit()) : ((IProgressReporter)new NativeExitWithFallback());
    }
}
