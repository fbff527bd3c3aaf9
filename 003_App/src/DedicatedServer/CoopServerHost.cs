/*
 * Runs a dedicated co-op campaign server as a three-phase state machine that the game's per-frame
 * Tick drives forward: waiting for boot, loading the campaign, then running it. OnSubModuleLoad
 * checks the EULA and runs Bootstrap, which reads launch arguments or the config file. Once a boot
 * watchdog expires, the waiting phase calls InitializeCoopServer, which installs Harmony patches,
 * prepares the save, starts hosting and moves to LoadingCampaign. When the game manager reports it
 * is loaded, EnterRunning checks the campaign and the listener and moves to CampaignRunning, where
 * each tick pumps the game loop, autosaves and logs status. TrySave and Shutdown share the
 * in-flight and shutdown flags, so a shutdown waits for its final save before exiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using App;
using App.Checks;
using App.Localization;
using Common;
using Common.Network;
using Common.Network.Session;
using Coop.Core.Common.Session;
using GameInterface;
using GameInterface.Services.GameDebug.Messages;
using GameInterface.Services.Modules;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace DedicatedServer
{
    /// <summary>
    /// All state lives in static fields shared by every entry point, and nothing resets the phase,
    /// so each process hosts a single run.
    /// </summary>
    public static class CoopServerHost
    {
        /// <summary>
        /// Phases only move forward: InitializeCoopServer sets LoadingCampaign at its end, and
        /// EnterRunning sets CampaignRunning.
        /// </summary>
        private enum ServerState { WaitingForStart, LoadingCampaign, CampaignRunning }

        /// <summary>
        /// Tick budget for LoadingCampaign. It is compared with tickCount, which counts from the
        /// first Tick, so ticks spent waiting also use up this budget.
        /// </summary>
        private const int MaxEarlyTicks = 30000;
        /// <summary>
        /// Counted with runningTicks, which only advances in CampaignRunning, so the first status
        /// line appears on the 900th running tick.
        /// </summary>
        private const int StatusLogIntervalTicks = 900;
        /// <summary>
        /// Measured from the first OnBeforeInitialModuleScreenSetAsRoot call.
        /// </summary>
        private const double BootWatchdogSeconds = 25.0;
        /// <summary>
        /// Measured from the first Tick, so hosting still starts if the initial module screen hook
        /// never fires.
        /// </summary>
        private const double GameLoopWatchdogSeconds = 35.0;
        private static ServerState phase = ServerState.WaitingForStart;
        private static int tickCount = 0;
        private static string saveName;
        private static SaveSession saveSession;
        private static bool dsArgPresent;
        private static string dsPassword;
        private static int runningTicks;
        private static int dsPort;
        /// <summary>
        /// Environment.TickCount64 in milliseconds at the first Tick.
        /// </summary>
        private static long gameLoopTickBase;
        /// <summary>
        /// -1 means the initial module screen hook has not run yet; Main then reports the
        /// boot-phase time as -1.
        /// </summary>
        private static long gameLoopStartTicks = -1;
        private static PipeLiveTestHost liveTestHost;
        private static bool lateAiTickWarned;
        /// <summary>
        /// MBSaveLoad method found by reflection on the first save and reused after that.
        /// </summary>
        private static MethodInfo saveMethod;
        /// <summary>
        /// Zero means autosave is off; TrySave only pushes the periodic schedule forward when this
        /// is positive.
        /// </summary>
        private static TimeSpan saveInterval = TimeSpan.Zero;
        /// <summary>
        /// MaxValue keeps TickPeriodicSave from firing until RunAutosave sets a real time.
        /// </summary>
        private static DateTime nextPeriodicSave = DateTime.MaxValue;
        /// <summary>
        /// Stops saves from overlapping; it is set before Save is called and cleared in
        /// CompleteSave or in TrySave's exception path.
        /// </summary>
        private static bool saveInFlight;
        /// <summary>
        /// Marks the current save as the final save of a shutdown, so CompleteSave either exits or
        /// cancels the shutdown.
        /// </summary>
        private static bool shutdownSaveInFlight;
        /// <summary>
        /// Set by Shutdown; it blocks periodic saves and repeat Shutdown calls until CancelShutdown
        /// clears it.
        /// </summary>
        private static bool shutdownRequested;
        /// <summary>
        /// Set once running reaches 30 ticks, whether or not a replay is configured.
        /// </summary>
        private static bool replayProbeDone;

        /// <summary>
        /// Entry point that runs before the game loop starts. It returns without bootstrapping when
        /// the EULA check fails.
        /// </summary>
        public static void OnSubModuleLoad()
        {
            // Report uptime for unexpected domain exceptions.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                UptimeReporter.Instance().WriteReportIf(Console.Out, e.IsTerminating, UptimeReporter.GetProcessUptime());

            // Falls back to a fixed text when the assembly has no informational version attribute.
            var pkg = typeof(CoopServerHost).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? StringTable.Text339();
            Console.WriteLine(StringTable.Text340() + pkg);
            DsConfig.Load();
            // Acceptance can already be recorded under the user directory or be given as a
            // command-line argument; otherwise the process exits with code 6.
            if (!ServerEula.EnsureAccepted(DsConfig.UserDir, Console.Out, ServerEula.HasAcceptanceArgument(Environment.GetCommandLineArgs())))
            {
                ExitScheduler.Shutdown(6);
                return;
            }
            ModuleVerifier.Verify();
            Bootstrap();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Bootstrap()
        {
            // Console logging is attached before anything else in the bootstrap prints.
            CoopDriver.AttachConsoleLog();
            LogVersionBlock();
            DsConfig.Load();
            ResolveModuleFeatures();
            string onStartSaveName;
            int dsOwnerPid;
            ServerVisibility dsVisibility;
            // A successful parse of managed-launch arguments overrides the config file for the
            // save name and password, and fills ManagedServerConfig with the owner process and
            // visibility.
            dsArgPresent = ServerLaunchArguments.TryParse(Environment.GetCommandLineArgs(), out onStartSaveName, out dsOwnerPid, out dsPassword, out dsVisibility);
            if (dsArgPresent)
            {
                saveName = onStartSaveName;
                ManagedServerConfig.SaveName = onStartSaveName;
                ManagedServerConfig.OwnerProcessId = dsOwnerPid;
                ManagedServerConfig.Visibility = dsVisibility;
                Console.WriteLine(StringTable.Text341() + saveName + StringTable.Text342());
            }
            else
            {
                // Without launch arguments, the save name comes from the config, or from a fixed
                // default name when the config has none.
                saveName = DsConfig.Current.SaveName ?? StringTable.Text343();
                Console.WriteLine($"{StringTable.Text341()}{saveName}{StringTable.Text218()}{StringTable.Text344()}{(DsConfig.Current.SaveName != null ? StringTable.Text346() : StringTable.Text345())}{StringTable.Text347()}");
            }
            // Created here, before any hosting, because InitializeCoopServer and the save path use
            // it for world options, save marking and result recording.
            saveSession = new SaveSession(DsConfig.UserDir, saveName);
            string password = dsArgPresent ? dsPassword : DsConfig.Current.Password;
            // Machine-readable console mode is on exactly when a password is set; the log shows
            // only the password length and where it came from.
            ServerConsole.MachineReadable = !string.IsNullOrEmpty(password);
            Console.WriteLine(ServerConsole.MachineReadable
                ? $"{StringTable.Text349()}{password.Length}{StringTable.Text350()}{(dsArgPresent ? StringTable.Text351() : StringTable.Text346())}{StringTable.Text068()}"
                : StringTable.Text348());
            var dsLanPort = LanPort();
            Console.WriteLine(!dsArgPresent
                ? $"{StringTable.Text352()}{dsLanPort}{StringTable.Text353()}"
                : $"{StringTable.Text352()}{dsLanPort}{StringTable.Text354()}");
            // The console is installed before the first status JSON; that status text is the same
            // one ShowServerStatus uses for WaitingForStart.
            ServerConsole.Install();
            ServerConsole.WriteStatusJson(StringTable.Text355(), saveName, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResolveModuleFeatures()
        {
            // Points an environment variable at the mod config folder under the user directory
            // before the checks run.
            Environment.SetEnvironmentVariable(StringTable.Text292(), BannerlordUserData.ResolveModConfigDir(DsConfig.UserDir));

            App.Checks.Bootstrap.Run();
            var moduleRoot = Path.GetDirectoryName(typeof(ModInformation).Assembly.Location);
            // A second check run gets its unsupported reason from the naval feature flag for this
            // module's folder; the result is then copied into ModInformation.IsNavalEnabled.
            App.Checks.Bootstrap.RunWithProvider(() => new NavalFeatureFlag().GetUnsupportedReason(moduleRoot));
            ModInformation.IsNavalEnabled = ResolverState.WarSailsOn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogVersionBlock()
        {
            Console.WriteLine(StringTable.Text356() + ModInformation.BuildVersion);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyServerPatches()
        {
            // Patches only the Harmony category named here, inside the GameInterface assembly;
            // InitializeCoopServer calls this after its other patches.
            HarmonyBootstrap.GetInstance().PatchCategory(typeof(IGameInterface).Assembly, StringTable.Text357());
            Console.WriteLine(StringTable.Text358());
        }

        public static void OnBeforeInitialModuleScreenSetAsRoot()
        {
            // Only the first call records a time, so the 25-second boot watchdog counts from the
            // first screen setup.
            if (gameLoopStartTicks < 0)
            {
                gameLoopStartTicks = Environment.TickCount64;
                Console.WriteLine($"{StringTable.Text359()}{tickCount}");
            }
        }

        public static void OnGameStart()
        {
            try
            {
                // When no IGameInterface is registered, this only logs; exceptions are also logged
                // and not rethrown, so game start carries on.
                if (ContainerProvider.TryResolve<IGameInterface>(out var gameInterface))
                {
                    gameInterface.PatchGameStarted();
                    Console.WriteLine(StringTable.Text360());
                }
                else
                {
                    Console.WriteLine(StringTable.Text361());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.Text362() + ex);
            }
        }

        public static void Tick(float dt)
        {
            // Post-increment: the first call sees 0 and records the base time, and after each call
            // tickCount equals the number of ticks so far.
            if (tickCount++ == 0)
            {
                gameLoopTickBase = Environment.TickCount64;
            }
            try
            {
                // Any exception that escapes a phase is fatal. It is logged with the phase and
                // written as a status, and the process exits with code 3 if the campaign was
                // running or 1 otherwise.
                Main(dt);
            }
            catch (Exception ex)
            {
                var message = $"{StringTable.Text363()}{phase}{StringTable.Text073()}";
                Console.WriteLine(message + ex);
                ServerConsole.WriteStatusJson(StringTable.Text364(), saveName, ex.GetType().Name + StringTable.Text073() + ex.Message);
                ExitScheduler.Shutdown(phase == ServerState.CampaignRunning ? 3 : 1);
            }
        }

        private static void Main(float dt)
        {
            // These three pumps run on every tick, whatever the phase.
            SteamBootstrap.Tick(dt);
            ServerConsole.Pump();
            PlayerRoster.Pump(tickCount);

            switch (phase)
            {
                case ServerState.WaitingForStart:
                    {
                        // Example: if the screen hook fired 25 s ago, bootPhaseSeconds is 25.0 and
                        // hosting starts. If the hook never fired, bootPhaseSeconds is -1 and only
                        // 35 s since the first tick triggers it.
                        double bootSeconds = (Environment.TickCount64 - gameLoopTickBase) / 1000.0;
                        double bootPhaseSeconds = gameLoopStartTicks >= 0 ? (Environment.TickCount64 - gameLoopStartTicks) / 1000.0 : -1;
                        if (bootPhaseSeconds >= BootWatchdogSeconds || bootSeconds >= GameLoopWatchdogSeconds)
                        {
                            var message = $"{StringTable.Text365()}{tickCount}{StringTable.Text097()}{bootSeconds.ToString(StringTable.Text366())}{StringTable.Text367()}";
                            Console.WriteLine(message);
                            // InitializeCoopServer ends by setting LoadingCampaign, so the next
                            // tick takes the loading branch.
                            InitializeCoopServer();
                        }
                        break;
                    }
                case ServerState.LoadingCampaign:
                    {
                        // While loading, the campaign setup and the game loop both advance every
                        // tick.
                        CampaignSetup.Update(tickCount);
                        CoopDriver.PumpGameLoop(TimeSpan.FromSeconds(dt));
                        // Loading counts as finished only when the current manager is an
                        // MBGameManager reporting IsLoaded. The return skips the progress and
                        // timeout checks on the tick that switches phase.
                        if ((GameManagerBase.Current as MBGameManager)?.IsLoaded ?? false)
                        {
                            EnterRunning();
                            return;
                        }
                        // Logs the active game state name every 300 ticks.
                        if (tickCount % 300 == 0)
                        {
                            var stateName = GameStateManager.Current?.ActiveState?.GetType().Name ?? StringTable.Text081();
                            Console.WriteLine($"{StringTable.Text368()}{tickCount}{StringTable.Text369()}{stateName}");
                        }
                        // Example: at tickCount 30001 the loading phase gives up and exits with
                        // code 2.
                        if (tickCount > MaxEarlyTicks)
                        {
                            var stateName = GameStateManager.Current?.ActiveState?.GetType().Name ?? StringTable.Text081();
                            Console.WriteLine($"{StringTable.Text370()}{tickCount}{StringTable.Text371()}{stateName}");
                            ExitScheduler.Shutdown(2);
                            return;
                        }
                        break;
                    }
                case ServerState.CampaignRunning:
                    {
                        // A running server whose campaign has gone away exits with code 0.
                        if (Campaign.Current == null)
                        {
                            Console.WriteLine(StringTable.Text372());
                            ExitScheduler.Shutdown(0);
                        }

                        // Late AI runs before the game loop pump; its exceptions are handled
                        // inside TickLateAi.
                        TickLateAi();

                        CoopDriver.PumpGameLoop(TimeSpan.FromSeconds(dt));
                        ReplayHeroProbe();
                        TickPeriodicSave();

                        // Pre-increment: status is logged on running ticks 900, 1800, and so on.
                        if (++runningTicks % StatusLogIntervalTicks == 0)
                        {
                            LogCampaignStatus();
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Done once at startup: installs the patches, prepares the save and starts hosting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeCoopServer()
        {
            // Falls back to the module's global state manager when no current one is set.
            if (GameStateManager.Current == null)
            {
                GameStateManager.Current = TaleWorlds.MountAndBlade.Module.CurrentModule.GlobalGameStateManager;
            }

            TWParallel.InitializeAndSetImplementation(new DefaultParallelDriver());
            Console.WriteLine(StringTable.Text373());

            // Harmony is installed before any of the Apply calls below that use its instance.
            HarmonyBootstrap.Install();

            // The tick trace patch is applied only when the config enables it.
            if (DsConfig.Current.TraceTick)
            {
                TickTracePatch.Apply(HarmonyBootstrap.GetInstance());
            }

            GameVersionGuard.Apply(HarmonyBootstrap.GetInstance());
            HostPatches.Apply();
            ConsoleDebugManager.Install();
            HostHooks.Install();
            // The environment variable is set to the user directory before the save directory
            // setup runs.
            Environment.SetEnvironmentVariable(StringTable.CachedString374(), DsConfig.UserDir);
            SaveDirectorySetup.Apply();
            // Sets the global save driver; TrySave also passes its own AsyncFileSaveDriver to each
            // Save call.
            MBSaveLoad.SetSaveDriver(new AsyncFileSaveDriver());
            InquiryAutoAcceptPatch.Apply(HarmonyBootstrap.GetInstance());
            ViewGuardPatches.Apply(HarmonyBootstrap.GetInstance());
            LoadingScreenGuardPatch.Apply(HarmonyBootstrap.GetInstance());
            HeroSpawnGuardPatch.Apply(HarmonyBootstrap.GetInstance());
            SiegeCampPositionGuardPatch.Apply(HarmonyBootstrap.GetInstance());
            ModuleValidationLogPatch.Apply(HarmonyBootstrap.GetInstance());
            NativeAutoSaveSuppressPatch.Apply(HarmonyBootstrap.GetInstance());
            ApplyServerPatches();

            // The global definition context is set up before world options are applied from the
            // save session; a line is logged only when options were applied.
            SaveManager.InitializeGlobalDefinitionContext();
            if (saveSession.ApplyWorldOptions())
            {
                Console.WriteLine(StringTable.CachedString375() + saveName + StringTable.Text172());
            }

            // Order matters here: ExposeCharacterBackup may first copy a blank save into place,
            // and ArmStartupBarrier then reports the save path only if the file exists.
            ExposeCharacterBackup();
            ArmStartupBarrier();

            // The driver is initialized before the live test host, Steam and the roster
            // subscription.
            CoopDriver.Initialize();
            // Create may return null, so Start is called through a null check.
            liveTestHost = PipeLiveTestHost.Create();
            liveTestHost?.Start();
            SteamBootstrap.Start();
            PlayerRoster.Subscribe();

            ServerConsole.WriteStatusJson(StringTable.CachedString376(), saveName, null);

            // Same password choice as in Bootstrap: launch arguments first, otherwise the config
            // file.
            string password = dsArgPresent ? dsPassword : DsConfig.Current.Password;
            if (!ConnectionPassword.IsValid(password))
            {
                Console.WriteLine(StringTable.CachedString377() + $"{128}{StringTable.CachedString378()}");
                ExitScheduler.Shutdown(2);
            }
            // A managed launch uses port 4200; otherwise the configured port is checked against
            // the allowed join ports.
            var port = LanPort();
            if (!ServerConfigData.IsValidJoinPort(port))
            {
                Console.WriteLine(StringTable.CachedString379());
                ExitScheduler.Shutdown(2);
            }
            Console.WriteLine(StringTable.CachedString380() + saveName + StringTable.CachedString381());
            // Stored before hosting starts, because EnterRunning checks the roster's listening
            // port against it.
            dsPort = port;
            CoopDriver.HostSaveGameAsServer(saveName, password, port);

            // Passes whether a game manager exists after the hosting call; on failure, the
            // callback writes a failure status and exits with the code it is given.
            SaveLoadFailure.ExitIfNotStarted(GameManagerBase.Current != null, saveName, Console.WriteLine, code =>
            {
                ServerConsole.WriteStatusJson(StringTable.Text364(), saveName, StringTable.GetString837());
                ExitScheduler.Shutdown(code);
            });
            phase = ServerState.LoadingCampaign;
        }

        /// <returns>The fixed managed-server port when launched with arguments, else the configured one.</returns>
        private static int LanPort()
        {
            if (!dsArgPresent)
            {
                return DsConfig.Current.Port;
            }

            return 4200;
        }

        /// <summary>
        /// The blank save's file name depends on whether the WarSails resolver state is on.
        /// </summary>
        private static string BlankSaveFile()
        {
            return BannerlordUserData.BlankSaveFor(ResolverState.WarSailsOn);
        }

        /// <summary>
        /// Makes sure the named save exists in the save folder under the user directory. The checks
        /// run in order: an existing file needs nothing; a managed launch only gets an error line;
        /// a custom module list exits with code 2; otherwise a blank save is copied in.
        /// </summary>
        private static void ExposeCharacterBackup()
        {
            var dir = Path.Combine(DsConfig.UserDir, StringTable.CachedString382());
            var target = Path.Combine(dir, saveName + StringTable.CachedString383());
            if (File.Exists(target))
            {
                return;
            }

            if (dsArgPresent)
            {
                Console.Error.WriteLine($"{StringTable.CachedString384()}{saveName}{StringTable.CachedString385()}{StringTable.Text172()}{dir}{StringTable.CachedString386()}");
                return;
            }

            if (ServerConfigData.IsCustomModuleList(DsConfig.Current.Modules))
            {
                Console.WriteLine($"{StringTable.CachedString387()}{saveName}{StringTable.CachedString388()}{StringTable.CachedString389()}{dir}{StringTable.Text218()}{StringTable.CachedString390()}{BlankSaveFile()}{StringTable.CachedString391()}");

                ExitScheduler.Shutdown(2);
                return;
            }

            var source = ResolveBlankSave(dir);
            // With no blank save found, an error is printed but startup continues.
            if (source == null)
            {
                Console.Error.WriteLine($"{StringTable.CachedString392()}{saveName}{StringTable.CachedString393()}{StringTable.CachedString394()}{BlankSaveFile()}{StringTable.CachedString395()}{StringTable.Text172()}{dir}{StringTable.CachedString396()}");

                return;
            }

            // CreateDirectory does nothing if the folder exists; File.Copy is safe without
            // overwrite because the target's absence was checked above.
            Directory.CreateDirectory(dir);
            File.Copy(source, target);
            Console.WriteLine(StringTable.CachedString392() + saveName + StringTable.CachedString397() + source + StringTable.Text172());
        }

        private static void ArmStartupBarrier()
        {
            // Builds the same path that ExposeCharacterBackup uses as its target.
            var saveRoot = Path.Combine(DsConfig.UserDir, StringTable.CachedString382(), saveName + StringTable.CachedString383());
            if (File.Exists(saveRoot))
            {
                App.Checks.Bootstrap.ReportModulePath(saveRoot);
            }
        }

        private static string ResolveBlankSave(string userSaveDir)
        {
            var name = BlankSaveFile();
            // The user save folder is searched before the app base directory; the first existing
            // file wins, and null means neither has it.
            foreach (var dir in new[] { userSaveDir, AppContext.BaseDirectory })
            {
                var path = Path.Combine(dir, name);
                if (File.Exists(path)) return path;
            }
            return null;
        }

        private static void EnterRunning()
        {
            var campaign = Campaign.Current;
            // Entering the running phase with no campaign exits with code 2.
            if (campaign == null)
            {
                Console.WriteLine($"{StringTable.CachedString398()}{tickCount}{StringTable.CachedString399()}");
                ExitScheduler.Shutdown(2);
                return;
            }
            Console.WriteLine($"{StringTable.CachedString400()}{tickCount}{StringTable.CachedString401()}");
            // A count of -1 in this line stands for a null collection.
            Console.WriteLine($"{StringTable.CachedString402()}{CampaignTime.Now}{StringTable.CachedString403()}{campaign.AliveHeroes?.Count ?? -1}{StringTable.Text076()}"
                + $"{StringTable.CachedString404()}{campaign.MobileParties?.Count ?? -1}{StringTable.CachedString405()}{campaign.Settlements?.Count ?? -1}");

            // Logs each minor faction clan with its rebel flag and template count, or a fixed
            // marker when templates are null.
            foreach (var clan in Clan.All)
            {
                if (clan.IsMinorFaction)
                {
                    var templates = clan.MinorFactionCharacterTemplates;
                    Console.WriteLine($"{StringTable.CachedString406()}{clan.StringId}{StringTable.Text076()}{StringTable.CachedString407()}{clan.IsRebelClan}{StringTable.CachedString408()}{(templates != null ? templates.Count.ToString() : StringTable.CachedString409())}");
                }
            }

            // Counts lord parties that have no leader hero.
            int leaderlessLordParties = 0;
            foreach (var party in campaign.MobileParties)
            {
                if (party.PartyComponent is LordPartyComponent && party.LeaderHero == null)
                {
                    leaderlessLordParties++;
                }
            }
            Console.WriteLine($"{StringTable.CachedString410()}{leaderlessLordParties}");

            if (DsConfig.Current.TracePublish)
            {
                // The publish trace patch is applied only after the campaign has loaded, and only
                // when the config enables it.
                PublishTracePatch.Apply(HarmonyBootstrap.GetInstance());
            }
            ModuleVerifier.VerifyLoaded();
            Console.WriteLine(StringTable.CachedString411());
            CoopDriver.SignalCampaignReady();
            // Exits with code 3 if the roster is not listening, or is listening on a port other
            // than the one InitializeCoopServer hosted on.
            if (!PlayerRoster.IsServerListening || PlayerRoster.ListeningPort != dsPort)
            {
                Console.Error.WriteLine($"{StringTable.CachedString412()}{dsPort}{StringTable.CachedString413()}");

                ExitScheduler.Shutdown(3);
                return;
            }

            // Prints a public static field read by reflection from an assembly loaded through
            // CoopDriver; on failure only the exception type is logged and startup goes on.
            try
            {
                Console.WriteLine(PropertyLineFormatter.FormatProperties(CoopDriver.EnsureLoaded(StringTable.Text255()).GetType(StringTable.CachedString414())?.GetField(StringTable.CachedString415(), BindingFlags.Public | BindingFlags.Static)?.GetValue(null)));
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.CachedString416() + ex.GetType().Name + StringTable.Text068());
            }
            // Campaign time starts and autosave is scheduled before the phase flips, so TrySave
            // keeps refusing saves until then.
            CoopDriver.StartCampaignTime();

            RunAutosave();
            Console.WriteLine(StringTable.CachedString417());
            phase = ServerState.CampaignRunning;
            ModuleStatusStarter.Start();
            ServerConsole.WriteStatusJson(StringTable.CachedString418(), saveName, null);
            ServerConsole.WriteCommandList();
        }

        private static void TickLateAi()
        {
            // Swallow late AI tick exceptions so they can't kill the whole tick thread; warn once.
            try
            {
                Campaign.LateAITick();
            }
            catch (Exception ex)
            {
                // Only the first exception is printed; later ones are dropped without a message
                // for the rest of the process.
                if (!lateAiTickWarned)
                {
                    lateAiTickWarned = true;
                    Console.WriteLine(StringTable.CachedString419() + ex);
                }
            }
        }

        /// <summary>
        /// Schedules periodic saves from the configured interval.
        /// </summary>
        private static void RunAutosave()
        {
            // Zero or a negative value turns autosave off and leaves nextPeriodicSave at MaxValue.
            // Example: 10 minutes puts the first save at UtcNow + 10 min.
            int interval = DsConfig.Current.AutosaveMinutes;
            if (interval <= 0)
            {
                Console.WriteLine(StringTable.CachedString420());
                return;
            }

            saveInterval = TimeSpan.FromMinutes(interval);
            nextPeriodicSave = DateTime.UtcNow + saveInterval;
            Console.WriteLine($"{StringTable.CachedString421()}{interval}{StringTable.CachedString422()}{saveName}{StringTable.CachedString423()}" + StringTable.CachedString424());
        }

        private static void TickPeriodicSave()
        {
            // No periodic saves run once a shutdown has been requested.
            if (shutdownRequested)
            {
                return;
            }

            if (DateTime.UtcNow < nextPeriodicSave)
            {
                return;
            }

            // The next save time is moved forward before TrySave, so a refused or failed save
            // waits a full interval instead of retrying every tick.
            nextPeriodicSave = DateTime.UtcNow + saveInterval;
            TrySave(StringTable.CachedString425());
        }

        /// <summary>
        /// Periodic and on-demand live saves flow here. Save() serializes the campaign and writes it
        /// through the async driver; the callback reports when the write completes. A save already
        /// in flight is refused.
        /// </summary>
        internal static bool TrySave(string trigger)
        {
            // Saves are refused before the campaign is running and after any phase other than
            // CampaignRunning.
            if (phase != ServerState.CampaignRunning)
            {
                Console.WriteLine($"{StringTable.Text117()}{trigger}{StringTable.CachedString426()}{phase}{StringTable.Text068()}");
                return false;
            }
            if (saveInFlight)
            {
                Console.WriteLine(StringTable.Text117() + trigger + StringTable.CachedString427());
                return false;
            }
            // Any save that gets past the two checks above resets the periodic timer, including
            // manual saves and ones later refused for a missing handler.
            if (saveInterval > TimeSpan.Zero)
            {
                nextPeriodicSave = DateTime.UtcNow + saveInterval;
            }

            try
            {
                SaveHandler saveHandler = Campaign.Current?.SaveHandler;
                if (saveHandler == null)
                {
                    Console.WriteLine(StringTable.Text117() + trigger + StringTable.CachedString428());
                    return false;
                }

                // The flag is set before the work starts, so the exception path below can clear
                // it.
                saveInFlight = true;
                Stopwatch duration = Stopwatch.StartNew();
                CampaignSaveMetaDataArgs metaDataArgs = saveHandler.GetSaveMetaData();
                if (saveMethod == null)
                {
                    // The method is looked up by name, including non-public members, and cached
                    // for later saves.
                    saveMethod = typeof(MBSaveLoad).GetMethod(StringTable.CachedString429(), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                // Builds the MetaData from the campaign's save arguments.
                MetaData metaData = (MetaData)saveMethod.Invoke(null, new object[] { metaDataArgs });
                StampGameVersion(metaData);
                // The session marks the save before the before-save event and the write.
                saveSession.MarkSave();
                CampaignEventDispatcher.Instance.OnBeforeSave();
                // Returns true once the write has started; the result arrives later through the
                // CompleteSave callback.
                TaleWorlds.Core.Game.Current.Save(metaData, saveName, new AsyncFileSaveDriver(), result => CompleteSave(trigger, duration, result));
                return true;
            }
            catch (Exception ex)
            {
                // On an exception, the failure is recorded and the flag cleared; returning false
                // makes Shutdown cancel.
                FinishSaveAttempt(false, trigger);
                saveInFlight = false;
                Console.WriteLine(StringTable.Text117() + trigger + StringTable.CachedString430() + ex);
                return false;
            }
        }

        private static void CompleteSave(string trigger, Stopwatch duration, TaleWorlds.Library.SaveResult result)
        {
            duration.Stop();
            bool ok = result == TaleWorlds.Library.SaveResult.Success;
            // ok stays true only when the write succeeded and the session also recorded the result
            // without throwing.
            ok = FinishSaveAttempt(ok, trigger) & ok;
            saveInFlight = false;
            if (ok)
            {
                // The final save of a shutdown is reported under the shutdown trigger.
                if (shutdownSaveInFlight)
                {
                    trigger = StringTable.CachedString431();
                }
                Console.WriteLine($"{StringTable.Text117()}{trigger}{StringTable.CachedString432()}{saveName}{StringTable.CachedString423()}{StringTable.Text344()}{duration.ElapsedMilliseconds}{StringTable.CachedString433()}");
            }
            else
            {
                // If the write succeeded but recording failed, a separate reason replaces the
                // result name.
                string reason = result == TaleWorlds.Library.SaveResult.Success ? StringTable.CachedString434() : result.ToString();
                Console.WriteLine($"{StringTable.Text117()}{trigger}{StringTable.CachedString435()}{reason}{StringTable.CachedString436()}");
            }

            // For a shutdown save, success exits the process. Failure cancels the shutdown, so the
            // server keeps running and Shutdown can be tried again.
            if (shutdownSaveInFlight)
            {
                if (ok)
                {
                    ExitAfterCleanRoomShutdown();
                    return;
                }
                CancelShutdown();
            }
        }

        private static void CancelShutdown()
        {
            // Clearing both flags lets periodic saves and a later Shutdown call work again; the
            // status is then published again.
            shutdownSaveInFlight = false;
            shutdownRequested = false;
            ShowServerStatus();
        }

        private static bool FinishSaveAttempt(bool ok, string trigger)
        {
            // Errors while recording the result are logged and returned as false instead of being
            // thrown.
            try
            {
                saveSession.RecordSaveResult(ok);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.Text117() + trigger + StringTable.CachedString437() + ex);
                return false;
            }
        }

        internal static bool IsSaveAllowed()
        {
            // True only while the campaign is running and no shutdown is pending.
            return BoolOperations.AndNot(phase == ServerState.CampaignRunning, shutdownRequested);
        }

        internal static int GetActivePort()
        {
            // Stays 0 until InitializeCoopServer stores the hosted port.
            return dsPort;
        }

        internal static void ShowServerStatus()
        {
            // A pending shutdown takes priority over the phase; each phase maps to the same status
            // text its own transition wrote.
            ServerConsole.WriteStatusJson(
                shutdownRequested ? StringTable.CachedString438()
                : phase == ServerState.CampaignRunning ? StringTable.CachedString418()
                : phase == ServerState.LoadingCampaign ? StringTable.CachedString376()
                : StringTable.Text355(),
                saveName, null);
        }

        internal static void Shutdown(bool allowSave = true)
        {
            // Repeat calls do nothing while a shutdown is pending.
            if (shutdownRequested)
            {
                return;
            }
            shutdownRequested = true;

            Console.WriteLine(StringTable.CachedString439());
            ServerConsole.WriteStatusJson(StringTable.CachedString438(), saveName, null);
            // Only a running campaign gets the broadcast and the final save; in other phases the
            // process exits straight away.
            if (phase == ServerState.CampaignRunning)
            {
                try
                {
                    // A failed broadcast is logged and does not stop the shutdown.
                    if (ContainerProvider.TryResolve<INetwork>(out var network))
                    {
                        network.SendAll(new SendInformationMessage(StringTable.CachedString440()));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(StringTable.CachedString441() + ex.Message);
                }

                if (allowSave)
                {
                    shutdownSaveInFlight = true;
                    // If a save is already in flight, its completion decides the exit because
                    // shutdownSaveInFlight is now set; otherwise a new save starts, and if TrySave
                    // refuses, the shutdown is cancelled.
                    if (saveInFlight || TrySave(StringTable.CachedString431()))
                    {
                        return;
                    }
                    CancelShutdown();
                    return;
                }
            }

            // Reached when the campaign is not running or when allowSave is false.
            ExitAfterCleanRoomShutdown();
        }

        private static void ExitAfterCleanRoomShutdown()
        {
            // The live test host is disposed and cleared before the exit with code 0.
            liveTestHost?.Dispose();
            liveTestHost = null;
            ExitScheduler.Shutdown(0);
        }

        internal static void RequestStatusLog()
        {
            // Outside the running phase, only the phase, save name and tick count are printed.
            if (phase != ServerState.CampaignRunning)
            {
                Console.WriteLine($"{StringTable.CachedString442()}{phase}{StringTable.CachedString443()}{saveName}{StringTable.CachedString444()}{tickCount}");
                return;
            }

            LogCampaignStatus();
        }

        private static void StampGameVersion(MetaData metaData)
        {
            // A version with a positive major number already under the first key is left
            // unchanged.
            if (ReadNativeAppVersion(metaData, StringTable.CachedString445()).Major > 0)
            {
                return;
            }

            // The version comes from the named module's info; if it has no positive major number,
            // the metadata is not touched.
            ApplicationVersion native = ModuleHelper.GetModuleInfo(StringTable.Text144())?.Version ?? ApplicationVersion.Empty;
            if (native.Major <= 0)
            {
                Console.WriteLine(StringTable.CachedString446());
                return;
            }

            metaData[StringTable.CachedString445()] = native.ToString();
            // The second key is filled only when it is missing or unreadable.
            if (ReadNativeAppVersion(metaData, StringTable.CachedString447()).Major <= 0)
            {
                metaData[StringTable.CachedString447()] = native.ToString();
            }
        }

        private static ApplicationVersion ReadNativeAppVersion(MetaData metaData, string key)
        {
            try
            {
                // Missing, empty or unparseable values all return ApplicationVersion.Empty, and
                // callers judge the result by its Major number.
                if (metaData.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text))
                {
                    return ApplicationVersion.FromString(text, 0);
                }
            }
            catch (Exception)
            {
                // Treat unreadable metadata as absent.
            }
            return ApplicationVersion.Empty;
        }

        /// <summary>
        /// Once, shortly after the campaign starts running, hands the configured replay file to the
        /// replay host in the background.
        /// </summary>
        private static void ReplayHeroProbe()
        {
            if (replayProbeDone)
            {
                return;
            }
            // Waits 30 running ticks. The done flag is set before the config check, so the probe
            // runs once whether or not a replay is configured.
            if (runningTicks < 30)
            {
                return;
            }
            replayProbeDone = true;
            if (!DsConfig.Current.ReplayHero)
            {
                return;
            }
            if (!File.Exists(StringTable.CachedString448()))
            {
                Console.WriteLine(StringTable.CachedString449());
                return;
            }

            // The file is read on the tick thread, and its bytes are handed to a thread-pool task
            // for loading.
            byte[] replayBytes = File.ReadAllBytes(StringTable.CachedString448());
            Console.WriteLine($"{StringTable.CachedString450()}{replayBytes.Length}{StringTable.CachedString451()}");
            Task.Run(() => LoadReplay(replayBytes));
        }

        private static void LoadReplay(byte[] replayBytes)
        {
            try
            {
                Assembly assembly = CoopDriver.EnsureLoaded(StringTable.Text255());
                // Passing true makes a missing type throw, which the catch below logs.
                Type hostType = assembly.GetType(StringTable.GetString838(), true);
                Type argumentType = assembly.GetType(StringTable.GetString839(), true);
                object[] args = new object[1];
                // The generic method returns a bool and fills args[0]; a false return or a null
                // instance logs a message and stops.
                if (!(bool)hostType.GetMethod(StringTable.GetString840()).MakeGenericMethod(new[] { argumentType }).Invoke(null, args) || args[0] == null)
                {
                    Console.WriteLine(StringTable.GetString841());
                    return;
                }
                // Invokes the named method on the resolved instance with the replay bytes; a null
                // result prints a fixed fallback text.
                object result = AccessTools.Method(args[0].GetType(), StringTable.GetString842()).Invoke(args[0], new object[] { replayBytes });
                Console.WriteLine(StringTable.GetString843() + (result ?? StringTable.Text077()));
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.GetString844() + ex);
            }
        }

        private static void LogCampaignStatus()
        {
            Campaign campaign = Campaign.Current;
            // -1 stands for a missing map-event list; the main party coordinates print empty when
            // there is no main party.
            int mapEvents = campaign?.MapEventManager?.MapEvents?.Count ?? -1;
            CampaignTime now = CampaignTime.Now;
            float? mainPartyX = campaign?.MainParty?.Position.X;
            float? mainPartyY = campaign?.MainParty?.Position.Y;
            Console.WriteLine(
                $"{StringTable.CachedString452()}{now}{StringTable.CachedString453()}{campaign?.TimeControlMode}{StringTable.Text076()}"
                + $"{StringTable.CachedString454()}{PlayerRoster.CountConnections()}{StringTable.Text076()}"
                + $"{StringTable.CachedString404()}{campaign?.MobileParties?.Count ?? -1}{StringTable.CachedString455()}{mapEvents}{StringTable.Text076()}"
                + $"{StringTable.CachedString456()}{mainPartyX?.ToString(StringTable.CachedString457())}{StringTable.CachedString458()}{mainPartyY?.ToString(StringTable.CachedString457())}{StringTable.Text076()}"
                + $"{StringTable.CachedString459()}{now.GetYear}{StringTable.CachedString460()}{(int)now.GetSeasonOfYear}{StringTable.CachedString461()}{now.GetDayOfSeason}{StringTable.CachedString462()}{now.GetHourOfDay}{StringTable.Text076()}"
                + $"{StringTable.CachedString463()}{CampaignTime.DaysInSeason}{StringTable.CachedString464()}{CampaignTime.SeasonsInYear}{StringTable.CachedString465()}{CampaignTime.HoursInDay}");
            LogBanditTrace(campaign);
        }

        private static void LogBanditTrace(Campaign campaign)
        {
            if (campaign?.MobileParties == null)
            {
                return;
            }
            // Bandit tracing runs only when the config enables it.
            if (!DsConfig.Current.TraceBandits)
            {
                return;
            }

            int inSettlement = 0;
            int roaming = 0;
            int settledShown = 0;
            int roamingShown = 0;
            for (int i = 0; i < campaign.MobileParties.Count; i++)
            {
                MobileParty party = campaign.MobileParties[i];
                if (!party.IsBandit || !party.IsActive)
                {
                    continue;
                }

                bool settled = party.CurrentSettlement != null;
                if (settled)
                {
                    inSettlement++;
                }
                else
                {
                    roaming++;
                }

                // Post-increment compares the count before this party. Example: with 5 roaming
                // bandits, the checks see 0, 1, 2, 3 and then 4, so the first 4 get detail lines;
                // settled parties get at most 2.
                if (settled ? settledShown++ < 2 : roamingShown++ < 4)
                {
                    Console.WriteLine(
                        $"{StringTable.CachedString466()}{party.StringId}{StringTable.CachedString467()}{party.CurrentSettlement?.StringId ?? StringTable.CachedString468()}{StringTable.Text076()}"
                        + $"{StringTable.CachedString469()}{party.DefaultBehavior}{StringTable.CachedString470()}{party.ShortTermBehavior}{StringTable.Text076()}"
                        + $"{StringTable.CachedString471()}{party.Position.X.ToString(StringTable.Text366())}{StringTable.CachedString458()}{party.Position.Y.ToString(StringTable.Text366())}"
                        + $"{StringTable.CachedString472()}{party.TargetPosition.X.ToString(StringTable.Text366())}{StringTable.CachedString458()}{party.TargetPosition.Y.ToString(StringTable.Text366())}{StringTable.CachedString473()}"
                        + $"{StringTable.CachedString474()}{party.MapEvent != null}{StringTable.CachedString475()}{party.Ai?.RethinkAtNextHourlyTick}");
                }
            }

            // The totals cover every active bandit party, including those that got no detail line.
            Console.WriteLine($"{StringTable.CachedString476()}{inSettlement}{StringTable.CachedString477()}{roaming}");
        }
    }
}
