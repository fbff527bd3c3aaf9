using System.Reflection;
using System.Runtime.Loader;
using App;
using App.Checks;
using Coop.Core.Server;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace DedicatedServer
{
    /// <summary>
    /// Drives the coop framework inside the engine: finds the framework's assemblies, starts its
    /// server and hosts the save, and pumps the game loop that a headless engine does not run.
    /// </summary>
    public static class CoopDriver
    {
        private static readonly Lazy<AssemblyLoader> Loader = new(() => new AssemblyLoader(ModPathResolver.CreateFor(ModuleBinPath), Assembly.LoadFrom));
        private static CoopServer server;

        /// <summary>The engine's bin folder, which the executable runs from.</summary>
        public static string ModuleBinPath => AppContext.BaseDirectory;

        /// <summary>
        /// Lets the engine find the framework's assemblies in the module folders. Installed once per
        /// process, whichever module calls first.
        /// </summary>
        public static void InstallResolver()
        {
            if (AppDomain.CurrentDomain.GetData(ModPathResolver.EarlyResolverInstalledKey) is true)
            {
                return;
            }
            AppDomain.CurrentDomain.SetData(ModPathResolver.EarlyResolverInstalledKey, true);
            AssemblyLoadContext.Default.Resolving += (context, name) => Loader.Value.ResolveAssembly(name.Name);
        }

        /// <summary>The framework's log goes to the console, and its warnings and errors are counted.</summary>
        public static void AttachConsoleLog()
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Sink(new LogEventSink())
                .WriteTo.Sink(new ConsoleSink())
                .CreateLogger();
        }

        /// <summary>The assembly of that name, loaded now if it is not yet; throws when none is found.</summary>
        public static Assembly EnsureLoaded(string name)
        {
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(loaded.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            return Assembly.Load(new AssemblyName(name));
        }

        /// <summary>Starts the framework's server with its services.</summary>
        public static void Initialize()
        {
            server = new CoopServer();
        }

        public static void HostSaveGameAsServer(string saveName, string password, int port)
        {
            server.HostSaveGame(saveName, password, port);
        }

        public static void PumpGameLoop(TimeSpan frameTime)
        {
            GameManagerBase.Current?.OnTick((float)frameTime.TotalSeconds);
        }

        /// <summary>Tells the framework that the campaign is loaded, so players can enter it.</summary>
        public static void SignalCampaignReady()
        {
            server.SignalCampaignReady();
        }

        public static void StartCampaignTime()
        {
            Campaign.Current.TimeControlMode = CampaignTimeControlMode.StoppablePlay;
        }

        private sealed class ConsoleSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                Console.WriteLine($"[{logEvent.Level}] {logEvent.RenderMessage()}{(logEvent.Exception == null ? "" : " " + logEvent.Exception)}");
            }
        }
    }
}
