// Stand-in for the engine's dedicated-server starter: loads the modules that _MODULES_ names, runs
// their sub-modules' hooks and ticks the game that they start.
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.Starter.DotNetCore
{
    internal static class Program
    {
        private const int FailureExitCode = 1;

        private static int Main(string[] args)
        {
            var list = Array.Find(args, a => a.StartsWith("_MODULES_*", StringComparison.Ordinal));
            if (list == null)
                return Fail("no _MODULES_ list on the command line");

            // This starter runs the engine as a dedicated server.
            GameNetwork.IsDedicatedServer = true;
            var modulesRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "Modules"));
            // An assembly that a module refers to by name is looked for in each listed module's bin.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) => list.Split('*')
                .Select(id => Path.Combine(modulesRoot, id, "bin", "Win64_Shipping_Server", new AssemblyName(e.Name).Name + ".dll"))
                .Where(File.Exists).Select(Assembly.LoadFrom).FirstOrDefault();
            var subModules = new List<(string Module, MBSubModuleBase SubModule)>();
            foreach (var id in list.Split('*', StringSplitOptions.RemoveEmptyEntries))
            {
                if (id == "_MODULES_")
                    continue;
                try
                {
                    foreach (var subModule in Load(modulesRoot, id))
                    {
                        TaleWorlds.MountAndBlade.Module.CurrentModule.AddSubModule(subModule);
                        subModules.Add((id, subModule));
                    }
                }
                catch (Exception e)
                {
                    return Fail("could not load module " + id + ": " + e.Message);
                }
            }

            if (!Run(subModules, "OnSubModuleLoad", s => s.OnSubModuleLoad())
                || !Run(subModules, "OnBeforeInitialModuleScreenSetAsRoot", s => s.OnBeforeInitialModuleScreenSetAsRoot()))
                return FailureExitCode;

            var clock = Stopwatch.StartNew();
            while (!TaleWorlds.Engine.Utilities.QuitRequested)
            {
                Thread.Sleep(15);
                var dt = (float)clock.Elapsed.TotalSeconds;
                clock.Restart();
                if (!Run(subModules, "OnApplicationTick", s => s.OnApplicationTick(dt)))
                    return FailureExitCode;
                // A game that the modules started loads over these ticks.
                try
                {
                    TaleWorlds.Core.GameManagerBase.Current?.OnTick(dt);
                }
                catch (Exception e)
                {
                    return Fail("the game's tick threw " + e);
                }
            }
            return 0;
        }

        // Each SubModule of the module's SubModule.xml, created from its DLL in the module's bin.
        private static IEnumerable<MBSubModuleBase> Load(string modulesRoot, string id)
        {
            var moduleDir = Path.Combine(modulesRoot, id);
            var descriptor = XDocument.Load(Path.Combine(moduleDir, "SubModule.xml")).Root!;
            var loaded = new List<MBSubModuleBase>();
            foreach (var sub in descriptor.Element("SubModules")?.Elements("SubModule") ?? [])
            {
                var dll = (string)sub.Element("DLLName")?.Attribute("value");
                var type = (string)sub.Element("SubModuleClassType")?.Attribute("value");
                var assembly = Assembly.LoadFrom(Path.Combine(moduleDir, "bin", "Win64_Shipping_Server", dll));
                var subModuleType = assembly.GetType(type, throwOnError: true)!;
                loaded.Add((MBSubModuleBase)Activator.CreateInstance(subModuleType)!);
            }
            return loaded;
        }

        private static bool Run(List<(string Module, MBSubModuleBase SubModule)> subModules, string hook, Action<MBSubModuleBase> call)
        {
            foreach (var (module, subModule) in subModules)
            {
                try
                {
                    call(subModule);
                }
                catch (Exception e)
                {
                    Fail(module + " " + subModule.GetType().FullName + "." + hook + " threw " + e);
                    return false;
                }
            }
            return true;
        }

        private static int Fail(string message)
        {
            Console.WriteLine("[Engine] FATAL: " + message);
            return FailureExitCode;
        }
    }
}
