/*
 * Starts the Steam API and then the Steam session, each inside its own try block, so a failure in
 * either is only logged and leaves the bootstrap unstarted. Once both are up, Tick pumps Steam
 * callbacks and the session on each call and watches for the game server logon. If logon is
 * reported but not yet recognized, Tick invokes a boot method by reflection. Stop runs at most
 * once, from the process-exit handler or from a direct call, and stops advertising before it shuts
 * the Steam API down.
 */
#nullable disable
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using App.Localization;
using Common;
using Common.Network.Session;
using Coop.Core.Common.Session;
using Coop.Steam;
using DedicatedServer;
using GameInterface;
using Steamworks;

namespace App.Checks
{
    /// <summary>
    /// Starts the Steam API and the Steam session of the headless server,
    /// pumps their callbacks once per tick and shuts both down on process
    /// exit.
    /// </summary>
    internal static class SteamBootstrap
    {
        private static bool s_started;
        // The installed session; non-null once Steam came online.
        private static IUpdateable s_session;
        /// <summary>
        /// Set by the first exception from TickCore. From then on Tick returns at once and the
        /// session is no longer updated.
        /// </summary>
        private static bool s_faulted;
        // Guards Stop against re-entry.
        private static int s_stopped;
        /// <summary>
        /// Counts ticks until SteamGameServerBoot.IsLoggedOn becomes true. It drives the periodic
        /// progress line and appears in the logon message.
        /// </summary>
        private static int s_ticksSinceStart;
        /// <summary>
        /// Counts only ticks on which SteamGameServer.BLoggedOn() returned true. It is never reset,
        /// so those ticks need not be consecutive.
        /// </summary>
        private static int s_loggedOnTicks;
        private static bool s_logonAnnounced;
        private static bool s_bootCallbackFired;
        /// <summary>
        /// The boot method runs on the 150th logged-on tick, not 150 ticks after start.
        /// </summary>
        private const int BootCallbackTicks = 150;

        internal static void Start()
        {
            if (!DsConfig.Current.Steam)
            {
                Console.WriteLine(StringTable.GetString759());
                return;
            }

            // Both variables get the same value and are set before the Steam API is initialized,
            // so they are already in the process environment when it starts.
            Environment.SetEnvironmentVariable(StringTable.GetString760(), StringTable.GetString761());
            Environment.SetEnvironmentVariable(StringTable.GetString762(), StringTable.GetString761());
            try
            {
                if (!InitializeSteamApi())
                {
                    Console.WriteLine(StringTable.GetString763());
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(StringTable.GetString764() + e.Message);
                return;
            }

            try
            {
                if (!StartSession())
                {
                    Console.WriteLine(StringTable.GetString765());
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(StringTable.GetString766() + e.Message);
                return;
            }

            // Reached only when both steps succeeded, so the exit handler is attached only to a
            // started bootstrap.
            s_started = true;
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Stop();
            Console.WriteLine(StringTable.GetString767());
        }

        /// <summary>
        /// Once-per-tick hook: pumps Steam callbacks and the session. A fault
        /// stops all further ticks.
        /// </summary>
        internal static void Tick(float dt)
        {
            if (!s_started || s_faulted)
                return;

            try
            {
                TickCore(dt);
            }
            catch (Exception e)
            {
                s_faulted = true;
                Console.WriteLine(StringTable.GetString768() + e);
            }
        }

        /// <summary>
        /// Stops advertising the session and shuts the Steam API down, once.
        /// </summary>
        internal static void Stop()
        {
            // Interlocked.Exchange lets only the first caller through, whether that is the exit
            // handler or an explicit call. A later call reads 1 and returns.
            if (!s_started || Interlocked.Exchange(ref s_stopped, 1) != 0)
                return;

            s_started = false;
            // Each step has its own try, so a failure to stop advertising still lets the Steam API
            // shut down.
            try
            {
                StopAdvertising();
            }
            catch (Exception e)
            {
                Console.WriteLine(StringTable.GetString769() + e.Message);
            }

            try
            {
                ShutdownSteamApi();
            }
            catch (Exception e)
            {
                Console.WriteLine(StringTable.GetString770() + e.Message);
            }
        }

        /// <summary>
        /// The Steam-facing helpers are kept out of line. A failure to resolve their types is then
        /// raised inside the caller's try block, not when the caller itself is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StopAdvertising()
        {
            if (ContainerProvider.TryResolve(out ISessionAdvertiser advertiser))
            {
                advertiser.StopAdvertising();
                Console.WriteLine(StringTable.GetString771());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShutdownSteamApi()
        {
            SteamAPI.Shutdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool InitializeSteamApi()
        {
            if (!SteamAPI.Init())
                return false;

            Console.WriteLine(StringTable.GetString772() + StringTable.GetString761() + StringTable.GetString773()
                + SteamFriends.GetPersonaName() + StringTable.Text327());
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool StartSession()
        {
            s_session = SteamIntegrationBoot.TryStartWithCallbackPump(true, Environment.CommandLine);
            return s_session != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TickCore(float dt)
        {
            SteamAPI.RunCallbacks();
            s_session.Update(TimeSpan.FromSeconds(dt));

            if (s_logonAnnounced)
                return;

            // Once logon is recognized, the tick count is printed once and every later tick skips
            // the checks below.
            if (SteamGameServerBoot.IsLoggedOn)
            {
                s_logonAnnounced = true;
                Console.WriteLine(StringTable.GetString774() + s_ticksSinceStart + StringTable.GetString775());
                return;
            }

            s_ticksSinceStart++;
            bool loggedOn = SteamGameServer.BLoggedOn();

            // Example: BLoggedOn is true on ticks 10 through 159. The counter reaches 150 on tick
            // 159 and the boot method runs then, and that tick prints no progress line. The
            // counter keeps rising past 150, so the equality can hold only once.
            if (loggedOn && ++s_loggedOnTicks == BootCallbackTicks && !s_bootCallbackFired)
            {
                s_bootCallbackFired = true;
                InvokeBootCallback();
                return;
            }

            // Prints progress at counted ticks 300, 600 and so on while logon is still
            // unrecognized.
            if (s_ticksSinceStart % 300 == 0)
            {
                Console.WriteLine(StringTable.GetString776() + s_ticksSinceStart
                    + StringTable.GetString777() + StringTable.GetString778() + loggedOn
                    + StringTable.GetString779());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeBootCallback()
        {
            try
            {
                MethodInfo method = typeof(SteamGameServerBoot).GetMethod(StringTable.GetString780(), BindingFlags.Static | BindingFlags.NonPublic);
                if (method == null)
                {
                    Console.WriteLine(StringTable.GetString781());
                    return;
                }

                // The argument is a default-constructed instance of the method's first parameter
                // type. For a struct that is its zeroed value.
                object argument = Activator.CreateInstance(method.GetParameters()[0].ParameterType);
                method.Invoke(null, new object[] { argument });
                Console.WriteLine(StringTable.GetString782());
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so Tick is not marked faulted.
                // s_bootCallbackFired is already set, so the call is not retried.
                Console.WriteLine(StringTable.GetString783() + e.Message);
            }
        }
    }
}
