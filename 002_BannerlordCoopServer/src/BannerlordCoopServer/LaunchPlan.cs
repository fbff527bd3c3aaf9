using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BannerlordCoopServer
{
    // Everything shared by the launch modes, done once in Main before the host is
    // built: locating the deployment root and .NET runtime, seeding server-config.json,
    // and preflight-checking the bootstrap save.
    internal sealed class LaunchPlan
    {
        private const string ServerDir = "Win64_Shipping_Server";
        private const string StarterDll = "TaleWorlds.Starter.DotNetCore.dll";
        // The runtime host's file name: dotnet.exe on Windows, dotnet elsewhere.
        private static readonly string DotnetExe = OperatingSystem.IsWindows() ? "dotnet.exe" : "dotnet";
        private const string ModConfig = "mod-config.json";
        private const string WorkshopModuleId = "Coop";
        private const string NightlyModuleId = "CoopNightly";
        private static readonly string[] EngineModules =
        {
            "Native", "SandBoxCore", "Sandbox",
        };
        private const string ServerModule = "DedicatedServer.Windows";
        private const string ServerModulePrefix = "DedicatedServer.";
        private const string ServerToolsModule = "DedicatedServer.EvrilinTools";
        internal const string ServerToolsSettings = "evrilin-server-tools.json";
        internal const string ServerToolsDefaultSettings = "evrilin-server-tools.default.json";
        internal const string ServerDataDirVariable = "EVRILIN_SERVER_DATA_DIR";
        internal const string ShippedModulesMarker = "evrilin-modules-added.txt";

        private static readonly JsonDocumentOptions JsoncOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        // The modules the server ships itself and always loads, whether or not
        // server-config.json lists them. They sit in the engine's module folder,
        // their ids start with DedicatedServer., and they load after the server's
        // own module.
        internal static readonly string[] ShippedModules =
        {
            "DedicatedServer.EvrilinTools",
            "DedicatedServer.CoopSaveRescue",
        };

#pragma warning disable SA1600
        public string Root;
        public string EngineRoot;
        public string ServerBin;
        public string Dotnet;
        public bool UsingBundled;
        public string UserDir;
        public string ConfigPath;
        public string SaveName; // save to host, "Game Saves/<name>.sav"
        public bool SaveFromConfig;
        public bool HostSpawn;
        public bool WillBootstrapSave;
        public bool HasPassword;
        public bool LogEnabled;
        public int CoopJoinPort = 4200;
        public string DevModuleRoot;
        public string DevSyncSummary;
        public string ModuleId;
        public List<string> ExtraModules = new List<string>(); // "modules" from server-config, minus Native and the Coop module
        public string[] Modules;   // an explicitly full /_MODULES_ order; null for the Native default
        public bool WarSails;      // NavalDLC from mod-config "warSails"
        public string BlankSave = "default_new_game.sav"; // the bootstrap file, which the launch mode must also check
        public List<string> Warnings = new List<string>(); // problems that leave the server running; the banner prints them
#pragma warning restore SA1600

        // Prints its own message and returns null when the deployment can't be used.
        public static LaunchPlan Resolve(Options opts, out int exitCode) =>
            Resolve(opts, AppContext.BaseDirectory, out exitCode);

        internal static LaunchPlan Resolve(Options opts, string baseDirectory, out int exitCode)
        {
            exitCode = 0;
            var plan = new LaunchPlan();

            // AppContext.BaseDirectory ends in a separator. Trimming it lets exeDir compare equal
            // to root and serverBin, which ReadCoopModuleId relies on.
            var exeDir = baseDirectory.TrimEnd(Path.DirectorySeparatorChar);

            // The deployment root is documented as the folder containing engine\ and
            // server-data\. Accepting an adjacent mod deployment is a compatibility
            // path only when the whole engine is present; a partial bin folder inside
            // a root tree must not be used as the launcher's base directory.
            var root = Path.Combine(exeDir, "engine");
            // Without a complete engine\bin\Win64_Shipping_Server, the exe's own folder is tried
            // as the root.
            if (!Directory.Exists(Path.Combine(root, "bin", ServerDir)))
                root = exeDir;

            var serverBin = Path.Combine(root, "bin", ServerDir);
            // The engine layout is checked first, so a stray DLL beside the exe is ignored when
            // the engine tree is whole.
            if (!File.Exists(Path.Combine(serverBin, StarterDll)))
            {
                // Pre-packaging installs ship the DLL next to the exe instead.
                if (File.Exists(Path.Combine(exeDir, StarterDll)))
                {
                    serverBin = exeDir;
                    root = exeDir;
                }
            }

            // This checks again after the fallback; the path printed is the last one tried.
            if (!File.Exists(Path.Combine(serverBin, StarterDll)))
            {
                Console.Error.WriteLine("[BannerlordCoopServer] FATAL: DS engine not found at " + Path.Combine(serverBin, StarterDll));
                Console.Error.WriteLine("  This exe must sit at the deployment root — the folder that contains");
                Console.Error.WriteLine("  engine\\ (bin, Modules, dotnet) and server-data\\.");
                Console.Error.WriteLine("  (The copy under source\\...\\bin\\Release is NOT runnable on its own.)");
                exitCode = 3;
                return null;
            }

            var dotnet = ResolveDotnet(root);
            if (dotnet is null)
            {
                Console.Error.WriteLine("[BannerlordCoopServer] FATAL: no .NET 8 runtime found.");
                Console.Error.WriteLine("  Expected a bundled runtime at " + Path.Combine(root, "dotnet", DotnetExe) + ".");
                Console.Error.WriteLine("  The deployment looks incomplete — re-stage it, or install the .NET 8");
                Console.Error.WriteLine("  x64 Runtime from https://dotnet.microsoft.com/download/dotnet/8.0");
                exitCode = 5;
                return null;
            }

            var hdDotnetRoot = Path.Combine(root, "dotnet");
            // The separator is appended so a sibling folder such as dotnet-old doesn't count as
            // bundled. A bare "dotnet" from PATH is never bundled.
            var usingBundled = dotnet.StartsWith(
                hdDotnetRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

            EngineUserData.Install(serverBin);

            var deploymentData = Path.Combine(exeDir, "server-data");
            // Where the saves and server-config.json go: by default the engine's own
            // Bannerlord user data (the same root as the mod's logs, dumps and map logs),
            // with a value from the launcher's --data-dir parameter winning when set.
            // The deployment's server-data folder is only the last fallback.
            var userDir = ResolveDataDir(opts, exeDir, deploymentData);
            var configPath = Path.Combine(userDir, "server-config.json");
            // This runs before the Game Saves bootstrap check below, so bootstrap saves copied
            // from server-data are already in place for it.
            EnsureDataDir(userDir, deploymentData);
            if (!opts.IsHostSpawn)
                EnsureConfigSeeded(configPath); // host spawn never writes the config

            // A freshly seeded config already has all three trace keys, so migration leaves it
            // unchanged.
            if (!opts.IsHostSpawn)
                MigrateServerConfig(configPath);

            // cfg is null when the file is missing or unreadable; every read below falls back to a
            // default through ?. or ??.
            var cfg = ReadConfig(configPath);

            // War Sails runs from its own bootstrap save.
            var warSailsConfig = DedicatedServer.WarSailsSetting.ModConfigPath(userDir);
            plan.WarSails = DedicatedServer.WarSailsSetting.IsOn(warSailsConfig);
            var blankSave = DedicatedServer.BannerlordUserData.BlankSaveFor(plan.WarSails);
            plan.BlankSave = blankSave;

            plan.HostSpawn = opts.IsHostSpawn;
            // A host spawn takes its password from the command line, never from
            // server-config.json.
            plan.HasPassword = !string.IsNullOrEmpty(opts.IsHostSpawn ? opts.HostSpawnPassword : cfg?.Password);
            // Logging is on unless "logFile" is explicitly false, including when there is no
            // config at all.
            plan.LogEnabled = cfg?.LogFile != false;

            // A host spawn always joins on 4200, whatever server-config.json says.
            var hostPort = opts.IsHostSpawn ? 4200 : (cfg?.Port ?? 4200);
            if (!DedicatedServer.ServerConfigData.IsValidJoinPort(hostPort))
            {
                Console.Error.WriteLine("[BannerlordCoopServer] FATAL: server-config.json 'port' must be 1-65535.");
                exitCode = 3;
                return null;
            }
            plan.CoopJoinPort = hostPort;

            var configSaveName = cfg?.SaveName;
            var devRoot = cfg?.DevModuleRoot;
            if (!string.IsNullOrEmpty(devRoot))
                plan.DevModuleRoot = Path.IsPathRooted(devRoot) ? Path.GetFullPath(devRoot) : Path.GetFullPath(Path.Combine(userDir, devRoot));
            // A normal launch without "saveName" hosts saveauto1; a host spawn has no default.
            var saveName = !opts.IsHostSpawn ? (configSaveName ?? "saveauto1") : opts.HostSpawnSave;

            // A malformed descriptor fails before any bootstrap save is staged.
            string coopModules;
            string[] configuredModules;
            List<string> extraModules;
            try
            {
                plan.ModuleId = ReadCoopModuleId(root, serverBin, out coopModules);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[BannerlordCoopServer] FATAL: " + ex.Message);
                exitCode = 3;
                return null;
            }

            // A stage that predates its own server modules gets them listed once, into its
            // own server-config.json.
            if (!opts.IsHostSpawn && AddShippedModules(configPath, coopModules))
                cfg = ReadConfig(configPath);

            // This uses cfg as re-read after AddShippedModules, so checks see the ids just added.
            if (!PreflightWarSails(cfg?.Modules, serverBin, coopModules, configPath, warSailsConfig,
                    plan.WarSails, out exitCode))
                return null;

            var gameSaves = Path.Combine(userDir, "Game Saves");
            var savePath = Path.Combine(gameSaves, saveName + ".sav");
            if (!File.Exists(savePath))
            {
                if (opts.IsHostSpawn)
                {
                    // The game names the file to host; once it's gone there is no save name to
                    // fall back on, and a missing named save is an error rather than a cue to
                    // bootstrap a fresh world.
                    Console.Error.WriteLine("[BannerlordCoopServer] FATAL: save not found: " + savePath);
                    Console.Error.WriteLine("  (named by the game's Host button via /coopsave and expected in that folder)");
                    exitCode = 4;
                    return null;
                }

                // Game Saves is searched before the engine bin folder, and loadedSave below uses
                // the same order.
                if (File.Exists(Path.Combine(gameSaves, blankSave))
                    || File.Exists(Path.Combine(serverBin, blankSave)))
                    plan.WillBootstrapSave = true;
                else
                {
                    Console.Error.WriteLine("[BannerlordCoopServer] FATAL: save not found: " + savePath);
                    Console.Error.WriteLine("  (and no " + blankSave + " to bootstrap from, in that folder");
                    Console.Error.WriteLine("   or in " + serverBin + ")");
                    exitCode = 4;
                    return null;
                }
            }

            plan.Root = exeDir;
            plan.EngineRoot = root;
            plan.ServerBin = serverBin;
            plan.Dotnet = dotnet;
            plan.UsingBundled = usingBundled;
            plan.UserDir = userDir;
            plan.ConfigPath = configPath;
            plan.SaveName = saveName;
            // True only when the config named the save, so the banner can tell a configured name
            // from the saveauto1 default.
            plan.SaveFromConfig = !opts.IsHostSpawn && configSaveName != null;

            // The save actually loaded: the one on disk, or, when none exists yet, the
            // bootstrap file the launch mode falls back to (Game Saves first).
            var loadedSave = !plan.WillBootstrapSave ? savePath
                : File.Exists(Path.Combine(gameSaves, blankSave)) ? Path.Combine(gameSaves, blankSave)
                : Path.Combine(serverBin, blankSave);

            configuredModules = cfg?.Modules;
            // When "modules" names Native, it is the whole load order; otherwise it lists extras
            // only.
            if (NamesNative(configuredModules))
            {
                if (!PreflightFullModuleOrder(
                        configuredModules, Path.GetDirectoryName(coopModules), configPath,
                        warSailsConfig, loadedSave, out exitCode))
                    return null;

                plan.Modules = configuredModules;
                // Only the shipped ids are passed on here, and those never throw, so this branch
                // can't fail with FileNotFoundException. The rest are already in plan.Modules.
                extraModules = ReadExtraModules(
                    new List<string>(Array.FindAll(configuredModules, IsShippedModule)),
                    plan.ModuleId, coopModules, plan.Warnings);
            }
            else
            {
                extraModules = ResolveExtraModules(
                    configuredModules == null ? null : new List<string>(configuredModules),
                    plan.ModuleId, coopModules, configPath, warSailsConfig, plan.WarSails,
                    loadedSave, plan.Warnings, out exitCode);
            }

            // Null means a message was printed and exitCode was set by the call that failed.
            if (extraModules == null)
                return null;

            plan.ExtraModules = extraModules;
            // This runs after ExtraModules is final, so a tools module dropped with a warning gets
            // no settings file.
            SeedServerToolsSettings(opts.IsHostSpawn, extraModules, coopModules, userDir);
            return plan;
        }

        // Fills evrilin-server-tools.json in the server's data folder from the
        // copy evrilin-server-tools.default.json shipped in the tools module.
        // Only ever fills in: a file the operator edited — or that the tools
        // module's own first boot already wrote — is never overwritten. Without
        // it the tools start on defaults with the offline XP freeze on.
        internal static void SeedServerToolsSettings(
            bool hostSpawn, List<string> extraModules, string modulesRoot, string userDir)
        {
            // This is absent when ReadExtraModules dropped the tools module as unloadable, so no
            // file is seeded for a module that won't run.
            if (!extraModules.Exists(id => string.Equals(id, ServerToolsModule, StringComparison.OrdinalIgnoreCase)))
                return;

            var baked = Path.Combine(modulesRoot, ServerToolsModule, ServerToolsDefaultSettings);
            var envDir = Environment.GetEnvironmentVariable(ServerDataDirVariable);
            // A host spawn uses the data folder variable from its environment, then the Documents
            // path. A normal launch always uses userDir.
            var serverDir = !hostSpawn
                ? userDir
                : !string.IsNullOrWhiteSpace(envDir)
                    ? envDir.Trim()
                    : Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        "Mount and Blade II Bannerlord", "CoopData", "DedicatedServer");
            var file = Path.Combine(serverDir, ServerToolsSettings);
            // An existing file is never replaced, whether the operator wrote it or the tools
            // module did.
            if (File.Exists(file))
                return;

            if (!File.Exists(baked))
            {
                Console.Error.WriteLine(
                    "[BannerlordCoopServer] WARNING: " + baked
                    + " is missing, so " + file + " was not created and the Evrilin tools run on their own defaults (the offline XP freeze is ON)");
                return;
            }

            try
            {
                CopyIfAbsent(baked, file);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(
                    "[BannerlordCoopServer] WARNING: could not copy " + baked + " to " + file
                    + " (" + ex.Message + "), so the Evrilin tools run on their own defaults (the offline XP freeze is ON)");
            }
        }

        internal static bool PreflightWarSails(
            IEnumerable<string> configured, string serverBin, string modulesRoot, string configPath,
            string modConfigPath, bool warSails, out int exitCode)
        {
            exitCode = 0;
            // NavalDLC must come from "warSails" only, which keeps a NavalDLC found later in the
            // extras traceable to that setting.
            if (DedicatedServer.WarSailsSetting.IsListedInModules(configured))
            {
                Console.Error.WriteLine(
                    "[BannerlordCoopServer] FATAL: \"modules\" lists NavalDLC, but War Sails is switched by \"warSails\" in \"modOptions\" of " + modConfigPath + ".");
                Console.Error.WriteLine("  Remove NavalDLC from \"modules\" in " + configPath + " and set \"warSails\": true instead.");
                exitCode = 10;
                return false;
            }

            // A full order is passed through as written and never gets NavalDLC inserted, so the
            // two settings can't be combined.
            if (warSails && NamesNative(configured))
            {
                Console.Error.WriteLine(
                    "[BannerlordCoopServer] FATAL: \"warSails\" is true in " + modConfigPath + ", but \"modules\" in " + configPath + " names Native, so it is the whole load order and can't take NavalDLC.");
                Console.Error.WriteLine("  Leave Native out of \"modules\" to list only extra modules, or set \"warSails\": false.");
                exitCode = 10;
                return false;
            }

            var gaps = WarSailsStagingPreflight.FindGaps(serverBin, modulesRoot, warSails);
            if (gaps.Count == 0)
                return true;

            var mode = warSails ? "on" : "off";
            Console.Error.WriteLine(
                "[BannerlordCoopServer] FATAL: \"warSails\" is " + (warSails ? "true" : "false") + " in " + modConfigPath
                + ", but this stage can't run War Sails " + mode + ":");
            foreach (var gap in gaps)
                Console.Error.WriteLine("  " + gap);

            Console.Error.WriteLine(
                "  Stage again on a machine with War Sails installed (a stage carries both modes), or set \"warSails\": false.");
            exitCode = 10;
            return false;
        }

        internal static List<string> ResolveExtraModules(
            List<string> configured, string coopModuleId, string modulesRoot, string configPath,
            string modConfigPath, bool warSails, string loadedSave, List<string> warnings, out int exitCode)
        {
            exitCode = 0;
            List<string> extraModules;
            try
            {
                extraModules = ReadExtraModules(configured, coopModuleId, modulesRoot, warnings);
            }
            catch (FileNotFoundException ex)
            {
                Console.Error.WriteLine("[BannerlordCoopServer] FATAL: " + ex.Message);
                Console.Error.WriteLine("  (\"modules\" in " + configPath + " — copy the mod folder into " + modulesRoot + " or remove it from the list)");
                exitCode = 8;
                return null;
            }

            // A leftover "NavalDLC" in "modules" is refused by an earlier check, so the only
            // NavalDLC that can be in this list was put there by warSails.
            if (!PreflightSaveWarSails(warSails, loadedSave, configPath, modConfigPath, out exitCode))
                return null;

            // Index 0 puts NavalDLC first among the extras, right after the Coop module in
            // EngineModuleOrder.
            if (warSails)
                extraModules.Insert(0, "NavalDLC");
            return extraModules;
        }

        internal static bool PreflightFullModuleOrder(
            string[] configured, string engineRoot, string configPath, string modConfigPath,
            string loadedSave, out int exitCode)
        {
            exitCode = 0;

            // Shipped modules are left out because a missing one is dropped with a warning rather
            // than failing the launch.
            var missing = FindMissingModules(
                engineRoot, Array.FindAll(configured, id => !IsShippedModule(id)));
            if (missing.Count > 0)
            {
                Console.Error.WriteLine(
                    "[BannerlordCoopServer] FATAL: server-config.json 'modules' names modules that are not staged: "
                    + string.Join(", ", missing));
                Console.Error.WriteLine("  Each needs " + Path.Combine(engineRoot, "Modules", "<id>", "SubModule.xml") + ".");
                exitCode = 3;
                return false;
            }

            // False is passed because a full order can never carry NavalDLC, as checked in
            // PreflightWarSails.
            return PreflightSaveWarSails(false, loadedSave, configPath, modConfigPath, out exitCode);
        }

        internal static bool PreflightSaveWarSails(
            bool warSails, string loadedSave, string configPath, string modConfigPath, out int exitCode)
        {
            exitCode = 0;
            var mismatch = DedicatedServer.SaveModulePreflight.FindWarSailsMismatch(warSails, loadedSave);
            if (mismatch == null)
                return true;

            Console.Error.WriteLine("[BannerlordCoopServer] FATAL: " + mismatch);
            Console.Error.WriteLine(
                "  Host a save made " + (warSails ? "with" : "without") + " NavalDLC (\"saveName\" in "
                + configPath + "), or set \"warSails\": " + (warSails ? "false" : "true") + " in " + modConfigPath + ".");
            exitCode = 9;
            return false;
        }

        // The configured modules the engine can't load: a named module with no
        // SubModule.xml under engineRoot naming its id, or an entry that is a path
        // rather than an id. Blank entries are skipped.
        internal static List<string> FindMissingModules(string engineRoot, string[] configured)
        {
            // Ids are matched without regard to case, as everywhere else in the module lists.
            var staged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var modulesDir = Path.Combine(engineRoot, "Modules");
            if (Directory.Exists(modulesDir))
            {
                foreach (var dir in Directory.GetDirectories(modulesDir))
                {
                    var descriptor = Path.Combine(dir, "SubModule.xml");
                    if (!File.Exists(descriptor))
                        continue;
                    try
                    {
                        var id = (string)XDocument.Load(descriptor).Root?.Element("Id")?.Attribute("value");
                        if (!string.IsNullOrWhiteSpace(id))
                            staged.Add(id.Trim());
                    }
                    catch (Exception ex) when (ex is System.Xml.XmlException or IOException)
                    {
                        // An unreadable descriptor identifies nothing.
                    }
                }
            }

            var missing = new List<string>();
            foreach (var module in configured ?? Array.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(module))
                    continue;

                var id = module.Trim();
                // An entry with a separator, a drive colon, "." or ".." is reported as missing
                // even if a staged id matched. For example, "..\\Foo" is never accepted.
                if ((id.IndexOfAny(new[] { '/', '\\', ':' }) < 0 && id != "." && id != "..")
                    && staged.Contains(id))
                    continue;

                missing.Add(id);
            }

            return missing;
        }

        // The extra modules to load after the Coop module, from server-config.json's
        // "modules": engine modules, the Coop module ids and the server's own module
        // always load and are skipped, as are repeated entries. Any other id throws if
        // its SubModule.xml doesn't exist, naming both the id and the path looked at.
        // The shipped modules are added whether listed or not.
        internal static List<string> ReadExtraModules(List<string> configured,
            string coopModuleId, string modulesRoot, List<string> warnings = null)
        {
            var ids = new List<string>();

            // The server's tools and the Save Rescue module are always on, and a
            // missing or broken module of either is dropped with a warning rather
            // than failing the launch.
            void AddShipped(string id)
            {
                var problem = ShippedModuleProblem(modulesRoot, id);
                if (problem == null)
                {
                    ids.Add(id);
                    return;
                }

                var warning = "[BannerlordCoopServer] WARNING: the Evrilin module " + id
                              + " is always on but could not load (" + problem + "), so this start runs without it";
                if (warnings != null)
                    warnings.Add(warning);
                else
                    Console.Error.WriteLine(warning);
            }

            // The seen set starts with the ids that always load, so listing them is a no-op. It
            // also removes repeats regardless of case.
            var seen = new HashSet<string>(EngineModules, StringComparer.OrdinalIgnoreCase)
            {
                coopModuleId, WorkshopModuleId, NightlyModuleId, ServerModule,
            };
            foreach (var name in configured ?? new List<string>())
            {
                var id = name?.Trim();
                // A null or blank entry is skipped silently.
                if (string.IsNullOrEmpty(id) || !seen.Add(id))
                    continue;

                // The id is taken with the array's own spelling, so the launch uses the canonical
                // case.
                var shipped = Array.Find(ShippedModules, module =>
                    string.Equals(module, id, StringComparison.OrdinalIgnoreCase));
                if (shipped != null)
                {
                    AddShipped(shipped);
                    continue;
                }

                // Only this path throws; shipped modules never do, and ResolveExtraModules turns
                // the throw into exit code 8.
                var descriptor = Path.Combine(modulesRoot, id, "SubModule.xml");
                if (!File.Exists(descriptor))
                    throw new FileNotFoundException(
                        "module \"" + id + "\" is not installed: " + descriptor + " not found", descriptor);
                ids.Add(id);
            }

            // A shipped module the config didn't list is appended after all listed extras; a
            // listed one keeps its place.
            foreach (var id in ShippedModules)
                if (seen.Add(id))
                    AddShipped(id);

            return ids;
        }

        // Null when the Evrilin module can load from this stage: its own
        // SubModule.xml names it and every DLL the XML names sits in the
        // module's own bin\Win64_Shipping_Server folder.
        private static string ShippedModuleProblem(string modulesRoot, string id)
        {
            var moduleDir = Path.Combine(modulesRoot, id);
            var descriptor = Path.Combine(moduleDir, "SubModule.xml");
            if (!File.Exists(descriptor))
                return descriptor + " is missing";

            try
            {
                var root = XDocument.Load(descriptor).Root;
                // The descriptor must name this very id, so a renamed or swapped folder is not
                // loaded under the wrong name.
                if (!string.Equals(((string)root?.Element("Id")?.Attribute("value"))?.Trim(), id,
                        StringComparison.OrdinalIgnoreCase))
                    return descriptor + " names another module";

                foreach (var sub in root.Element("SubModules")?.Elements("SubModule") ?? Array.Empty<XElement>())
                {
                    var dll = ((string)sub.Element("DLLName")?.Attribute("value"))?.Trim();
                    // DLLs are only looked for in the module's own server bin folder; an empty
                    // DLLName is not checked.
                    if (!string.IsNullOrEmpty(dll) && !File.Exists(Path.Combine(moduleDir, "bin", ServerDir, dll)))
                        return Path.Combine(moduleDir, "bin", ServerDir, dll) + " is missing";
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any failure, I/O or XML, becomes a problem string, so a broken shipped module
                // only costs a warning.
                return descriptor + " can't be read (" + ex.Message + ")";
            }
        }

        // Re-stages the configured module source over the deployment copy. Returns
        // false (after printing why) when the sync can't run, so the launcher stops
        // instead of booting a half-updated module.
        public bool SyncDevModule(out int exitCode)
        {
            exitCode = 0;
            if (DevModuleRoot is null)
                return true;

            Console.WriteLine("[BannerlordCoopServer] DEV MODULE: re-staging engine\\Modules\\Coop from " + DevModuleRoot);
            try
            {
                DevSyncSummary = DevModuleSync.Run(DevModuleRoot, EngineRoot, ServerBin);
                // Re-read the id: a source descriptor that lost its Coop id must fail here.
                ModuleId = ReadCoopModuleId(EngineRoot, ServerBin, out _);
                Console.WriteLine("[BannerlordCoopServer]   synced: " + DevSyncSummary);
                return true;
            }
            catch (Exception ex)
            {
                // A DevModuleSyncException already has an operator-facing message; anything else
                // prints in full with its stack trace.
                var detail = ex is DevModuleSyncException ? ex.Message : ex.ToString();
                Console.Error.WriteLine("[BannerlordCoopServer] FATAL: dev module sync failed: " + detail);
                Console.Error.WriteLine("  (\"devModuleRoot\" in " + ConfigPath + " — remove the key to boot the module as staged)");
                exitCode = 7;
                return false;
            }
        }

        // --data-dir wins, relative to the deployment root; otherwise a host-spawn
        // child uses Bannerlord's user data root and a normal launch the server's
        // folder in it, with the deployment data as the final fallback.
        private static string ResolveDataDir(Options opts, string root, string deploymentData)
        {
            // A relative --data-dir resolves against the folder the exe sits in, which is what
            // Resolve passes as root.
            if (!string.IsNullOrEmpty(opts.DataDir))
                return Path.IsPathRooted(opts.DataDir)
                    ? Path.GetFullPath(opts.DataDir)
                    : Path.GetFullPath(Path.Combine(root, opts.DataDir));

            if (opts.IsHostSpawn)
                return DedicatedServer.BannerlordUserData.Root
                    ?? DedicatedServer.BannerlordUserData.ServerDir
                    ?? deploymentData;

            return DedicatedServer.BannerlordUserData.ServerDir ?? deploymentData;
        }

        public void ApplyEnvironment(Options opts)
        {
            // The user directory is handed on through the environment.
            Environment.SetEnvironmentVariable("BANNERLORD_USER_DIR", UserDir);
            // A host-spawn child leaves the data folder variable as it inherited it, which
            // SeedServerToolsSettings reads for host spawns.
            if (!HostSpawn)
                Environment.SetEnvironmentVariable(ServerDataDirVariable, UserDir);

            if (UsingBundled)
            {
                Environment.SetEnvironmentVariable("DOTNET_ROOT", Path.Combine(EngineRoot, "dotnet"));
                // Turning off multilevel lookup keeps the bundled runtime from being swapped for a
                // globally installed one.
                Environment.SetEnvironmentVariable("DOTNET_MULTILEVEL_LOOKUP", "0");
            }

            if (opts.Trace)
            {
                Environment.SetEnvironmentVariable("MONOMOD_LogToFile", Path.Combine(EngineRoot, "mmlog.txt"));
                Environment.SetEnvironmentVariable("MONOMOD_LogSpam", "1");
                Environment.SetEnvironmentVariable("DOTNET_DbgEnableMiniDump", "1");
                Environment.SetEnvironmentVariable("DOTNET_DbgMiniDumpType", "2");
                // %p in the dump name is replaced with the process id, so dumps from different
                // runs don't overwrite each other.
                Environment.SetEnvironmentVariable(
                    "DOTNET_DbgMiniDumpName", Path.Combine(EngineRoot, "coredump.%p"));
            }
        }

        // The managed server process, run with ServerBin as its working directory.
        public ProcessStartInfo BuildStartInfo(Options opts, bool tui, string logPath)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Dotnet,
                WorkingDirectory = ServerBin,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = new System.Text.UTF8Encoding(false),
                StandardErrorEncoding = new System.Text.UTF8Encoding(false),
            };
            // A bare file name, resolved against WorkingDirectory, which is ServerBin.
            psi.ArgumentList.Add(StarterDll);
            // Extras starting with DedicatedServer. are passed separately so they load after the
            // server's own module; the rest come from EngineModuleOrder.
            psi.ArgumentList.Add(BuildModuleArgument(
                ModuleId, EngineModuleOrder(),
                ExtraModules.FindAll(id => id.StartsWith(ServerModulePrefix, StringComparison.OrdinalIgnoreCase))));
            psi.ArgumentList.Add("/dedicatedcustomserver");
            // The engine port and region follow /dedicatedcustomserver as positional arguments, in
            // this order.
            psi.ArgumentList.Add(opts.Port.ToString());
            psi.ArgumentList.Add(opts.Region);
            psi.ArgumentList.Add("0");
            if (opts.NoWatchdog)
                psi.ArgumentList.Add("no_watchdog");
            if (!string.IsNullOrEmpty(opts.LiveTestRunToken))
            {
                psi.ArgumentList.Add("/cooptestrun");
                psi.ArgumentList.Add(opts.LiveTestRunToken);
                if (!string.IsNullOrWhiteSpace(logPath))
                {
                    psi.ArgumentList.Add("/cooptestlog");
                    psi.ArgumentList.Add(logPath);
                }
            }
            if (opts.IsHostSpawn)
            {
                psi.ArgumentList.Add("/coopsave");
                psi.ArgumentList.Add(opts.HostSpawnSave);
                if (!string.IsNullOrEmpty(opts.HostSpawnOwnerPid))
                {
                    psi.ArgumentList.Add("/coopowner");
                    psi.ArgumentList.Add(opts.HostSpawnOwnerPid);
                }
                if (!string.IsNullOrEmpty(opts.HostSpawnVisibility))
                {
                    psi.ArgumentList.Add("/coopvisibility");
                    psi.ArgumentList.Add(opts.HostSpawnVisibility);
                }

                if (!string.IsNullOrEmpty(opts.HostSpawnPassword))
                {
                    psi.ArgumentList.Add("/cooppassword");
                    psi.ArgumentList.Add(opts.HostSpawnPassword);
                }
            }

            // The server reads console commands from stdin, so stdin is redirected
            // whenever the TUI or an input pipe feeds it.
            if (tui || opts.PipeInput)
            {
                psi.RedirectStandardInput = true;
                // UTF-8 without a BOM, so the first console command isn't preceded by BOM bytes.
                psi.StandardInputEncoding = new System.Text.UTF8Encoding(false);
                psi.CreateNoWindow = true;
            }

            return psi;
        }

        // Whether the configured list names Native, which makes the configured modules
        // the whole (explicit) list instead of extras after the engine default.
        internal static bool NamesNative(IEnumerable<string> configured)
        {
            return configured?.Any(m => string.Equals(m?.Trim(), "Native", StringComparison.OrdinalIgnoreCase)) == true;
        }

        // A module the server ships itself: its files sit in the engine's module
        // folder, and it must keep its place in the load order whether or not the
        // stage's "modules" lists it.
        private static bool IsShippedModule(string id)
        {
            return Array.Exists(ShippedModules, module =>
                string.Equals(module, id?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        internal static string BuildModuleArgument(
            string moduleId, string[] configured, IEnumerable<string> afterServer = null)
        {
            var beforeServer = new List<string>();
            var explicitAfterServer = new List<string>();
            foreach (var name in configured ?? Array.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(name))
                    continue;
                var module = name.Trim();
                // DedicatedServer.Windows stays where it is listed; any other DedicatedServer.* id
                // is moved after it.
                if (module.StartsWith(ServerModulePrefix, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(module, ServerModule, StringComparison.OrdinalIgnoreCase))
                {
                    explicitAfterServer.Add(module);
                    continue;
                }
                beforeServer.Add(module);
            }

            // The extras passed in are added only if the configured list didn't already place
            // them.
            foreach (var module in afterServer ?? Array.Empty<string>())
            {
                if (!explicitAfterServer.Contains(module, StringComparer.OrdinalIgnoreCase))
                    explicitAfterServer.Add(module);
            }

            // An order made only of server modules, or an empty one, falls back to the engine
            // default.
            if (beforeServer.Count == 0)
                beforeServer.AddRange(new[]
                {
                    "Native", "SandBoxCore", "Sandbox",
                });

            // The Coop module and the server module are appended only when missing, so an explicit
            // order keeps their positions.
            if (!beforeServer.Contains(moduleId, StringComparer.OrdinalIgnoreCase))
                beforeServer.Add(moduleId);

            if (!beforeServer.Contains(ServerModule, StringComparer.OrdinalIgnoreCase))
                beforeServer.Add(ServerModule);

            beforeServer.AddRange(explicitAfterServer);
            // For example, Coop with the default order and EvrilinTools after it gives
            // "_MODULES_*Native*SandBoxCore*Sandbox*Coop*DedicatedServer.Windows*DedicatedServer.EvrilinTools*_MODULES_".
            return "_MODULES_*" + string.Join("*", beforeServer) + "*_MODULES_";
        }

        private string[] EngineModuleOrder()
        {
            // An explicit full order is already the complete /_MODULES_ list, in the
            // order the operator wants, minus the shipped modules. An order that omits
            // the server's own DedicatedServer.* module keeps BuildModuleArgument's
            // placement (right after the Coop module) rather than being rewritten here.
            if (Modules != null)
                return Array.FindAll(Modules, id => !IsShippedModule(id));

            // The default order is the engine modules, then Coop, then extras, then the server
            // module. BuildModuleArgument appends DedicatedServer.* extras after that.
            var modules = new List<string>(EngineModules) { ModuleId };

            // NavalDLC, when on, is the first extra, so it loads directly after Coop.
            modules.AddRange(ExtraModules.FindAll(id => !id.StartsWith(ServerModulePrefix, StringComparison.OrdinalIgnoreCase)));
            modules.Add(ServerModule);
            return modules.ToArray();
        }

        // The Coop module's id from its descriptor in Modules\Coop: "Coop" for a
        // Workshop stage or "CoopNightly" for a nightly one; anything else is refused.
        internal static string ReadCoopModuleId(string engineRoot, string serverBin, out string modulesRoot)
        {
            modulesRoot = Path.Combine(engineRoot, "Modules");
            var descriptor = Path.Combine(modulesRoot, WorkshopModuleId, "SubModule.xml");
            // In a pre-packaging install, where root and bin are the same folder, Modules is
            // looked for two levels above the bin folder.
            if (!File.Exists(descriptor) && string.Equals(engineRoot, serverBin, StringComparison.OrdinalIgnoreCase))
            {
                modulesRoot = Path.GetFullPath(Path.Combine(serverBin, "..", "..", "Modules"));
                descriptor = Path.Combine(modulesRoot, WorkshopModuleId, "SubModule.xml");
            }
            if (!File.Exists(descriptor))
                throw new InvalidDataException("Coop module descriptor not found: " + descriptor);

            // XML errors propagate to the caller, which reports them as FATAL before any save is
            // staged.
            var id = (string)XDocument.Load(descriptor).Root?.Element("Id")?.Attribute("value");
            // An ordinal, case-sensitive comparison: "coop" is refused.
            if (id != WorkshopModuleId && id != NightlyModuleId)
                throw new InvalidDataException("unsupported Coop module ID in " + descriptor + ": " + (id ?? "(missing)"));
            return id;
        }

        // The startup banner as plain lines (the non-TUI modes print it directly).
        public string[] BannerLines(Options opts, string logPath)
        {
            var lines = new List<string>
            {
                "========================================================",
                "  Bannerlord Coop  —  Dedicated Server",
                "    save : " + SaveName + ".sav"
                    + (HostSpawn ? "   (in-game Host click)"
                     : SaveFromConfig ? "   (server-config.json)"
                     : "   (default)")
                    + (WillBootstrapSave ? "   [new world from " + BlankSave + "]" : ""),
                "    port : UDP " + CoopJoinPort + " — coop clients connect here   (engine custom server: " + opts.Port + "/" + opts.Region + ")",
                "    pass : " + (HasPassword ? "set — joining players are prompted"
                                  : HostSpawn ? "none (set one in the Host dialog)"
                                  : "none (\"password\" in server-config.json)"),
            };
            if (DevModuleRoot is not null)
                lines.Add("    dev  : Modules\\Coop synced from " + DevModuleRoot + (DevSyncSummary is null ? "" : "   (" + DevSyncSummary + ")"));
            if (WarSails)
                lines.Add("    dlc  : NavalDLC (War Sails)   (\"warSails\" in mod-config.json)");

            // NavalDLC is left out here because it has its own "dlc" line.
            var serverModules = ExtraModules.FindAll(id => id != "NavalDLC");
            if (serverModules.Count > 0)
                lines.Add("    mods : " + string.Join(", ", serverModules) + "   (\"modules\" in server-config.json, the Evrilin modules always)");

            lines.Add("    data : " + UserDir);
            lines.Add("    conf : " + ConfigPath);
            // A null logPath means either that logging is disabled or that the file could not be
            // opened; LogEnabled tells which.
            lines.Add("    log  : " + (logPath ?? (LogEnabled ? "(could not open — console only)" : "disabled (\"logFile\": false)")));
            lines.Add("    .net : " + (UsingBundled ? "bundled (no system .NET required)" : "system install — " + Dotnet));
            lines.Add("========================================================");
            lines.AddRange(Warnings);
            return lines.ToArray();
        }

        // Created on a fresh deployment, so every setting is discoverable where an
        // operator looks first. Written as one annotated string, not through the
        // serializer, so the comments survive; the reader accepts comments and
        // trailing commas.
        private const string DefaultConfig =
            "{\n"
            + "  // Bannerlord Coop dedicated server configuration — the single source of\n"
            + "  // server settings. Comments and trailing commas are allowed in this file.\n"
            + "  //\n"
            + "  // This file lives IN the server's data folder, beside its saves and logs —\n"
            + "  // created here on the first run, and never touched by a server reinstall or\n"
            + "  // update. The folder itself is picked by the launcher's --data-dir parameter;\n"
            + "  // unset, it is the Coop mod's folder inside Bannerlord's own user data:\n"
            + "  //   Windows  Documents\\Mount and Blade II Bannerlord\\CoopData\\DedicatedServer\n"
            + "  //   Linux    $HOME/Mount and Blade II Bannerlord/CoopData/DedicatedServer\n"
            + "  // deliberately OUTSIDE the server's install folder, so re-downloading,\n"
            + "  // re-unzipping or re-syncing the server can never take a world or a setting\n"
            + "  // with it. The boot banner prints the paths in use (\"data :\" / \"conf :\").\n"
            + "\n"
            + "  // Save to host, from \"Game Saves\" in this folder (no .sav extension). If it\n"
            + "  // does not exist, a fresh world is created from default_new_game.sav and\n"
            + "  // saved under this name. Two previous generations are retained beside it as\n"
            + "  // <saveName>.backup1 and <saveName>.backup2, including paired JSON files.\n"
            + "  \"saveName\": \"saveauto1\",\n"
            + "\n"
            + "  // Minutes between world autosaves; 0 disables autosaving.\n"
            + "  \"autosaveMinutes\": 5,\n"
            + "\n"
            + "  // Connection password (up to 128 characters). Joining players are prompted\n"
            + "  // for it; wrong or missing answers are rejected. Empty = no password.\n"
            + "  \"password\": \"\",\n"
            + "\n"
            + "  // UDP port coop clients connect to (1-65535). Joining players must use this\n"
            + "  // same port in the connect menu. Forward it if you use direct connect. Steam\n"
            + "  // joins still advertise this port. Default 4200.\n"
            + "  \"port\": 4200,\n"
            + "\n"
            + "  // Write everything the server prints to logs\\coop-server-*.log in this\n"
            + "  // folder (one file per launch, newest 10 kept). false = console only.\n"
            + "  \"logFile\": true,\n"
            + "\n"
            + "  // Advertise this server on Steam (public lobby, Steam friend joins, traffic\n"
            + "  // relayed over Steam - no port forwarding needed) when a logged-in Steam\n"
            + "  // client is running on this machine. false = direct connect on the configured\n"
            + "  // UDP port (default 4200) only.\n"
            + "  \"steam\": true,\n"
            + "\n"
            + "  // Extra modules loaded after Coop, in this order; each is a folder in\n"
            + "  // engine\\Modules. The server ships two Evrilin modules that are always on:\n"
            + "  // server tools (console commands and host rules) and Save Rescue (repairs\n"
            + "  // known broken save data on every start). The launcher loads both on every\n"
            + "  // start, listed or not, and skips one whose folder is missing or broken.\n"
            + "  // Ids that start with DedicatedServer. load after the server's own module.\n"
            + "  \"modules\": [\"DedicatedServer.EvrilinTools\", \"DedicatedServer.CoopSaveRescue\"],\n"
            + "\n"
            + "  // GAMEPLAY settings (campaign difficulty, world aging) live in\n"
            + "  // mod-config.json one level up, in the CoopData folder itself — one gameplay\n"
            + "  // config shared with player-hosted co-op sessions on this account, created on\n"
            + "  // the first boot and owned by the Coop mod. This file only configures the\n"
            + "  // server process.\n"
            + "\n"
            + "  // Emit campaign tick breadcrumbs. This is verbose; enable it only when asked\n"
            + "  // to capture tick-path evidence for a bug report.\n"
            + "  \"traceTick\": false,\n"
            + "\n"
            + "  // Bracket every subscriber publish invocation. A ticking campaign can emit\n"
            + "  // thousands of lines per minute; enable it only for a publish-path failure.\n"
            + "  \"tracePublish\": false,\n"
            + "\n"
            + "  // Emit one bandit-party AI sample per campaign pulse. Enable it only when\n"
            + "  // asked to capture bandit movement or settlement diagnostics.\n"
            + "  \"traceBandits\": false,\n"
            + "}\n";

        // Writes the default config when none exists yet; an existing file is never touched.
        internal static void EnsureConfigSeeded(string path)
        {
            try
            {
                if (File.Exists(path))
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, DefaultConfig);
                Console.WriteLine("[BannerlordCoopServer] created " + path + " — edit it to configure the server");
            }
            catch (Exception ex)
            {
                // Failing to seed never stops the launch; ReadConfig then returns null and
                // defaults apply.
                Console.Error.WriteLine("[BannerlordCoopServer] could not seed server-config.json (" + ex.Message + ") — the server runs on defaults");
            }
        }

        internal static DedicatedServer.ServerConfigData ReadConfig(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                return JsonSerializer.Deserialize<DedicatedServer.ServerConfigData>(
                    File.ReadAllText(path), DedicatedServer.ServerConfigData.ReaderOptions);
            }
            catch (Exception ex)
            {
                // An unreadable config gives the same null as a missing one, so the launch
                // continues on defaults.
                Console.Error.WriteLine("[BannerlordCoopServer] server-config.json unreadable (" + ex.Message + ") — continuing with defaults");
                return null;
            }
        }

        // Prepares a gameplay data folder that is separate from the executable install.
        // Existing player files are never overwritten.
        //
        // Unless the folder in effect is the deployment's own server-data, the
        // bootstrap saves and the coop gameplay config are copied into it from there.
        private static void EnsureDataDir(string userDir, string deploymentData)
        {
            try
            {
                Directory.CreateDirectory(userDir);
                // Both paths are normalised before comparing, so "server-data\\" and "server-data"
                // count as the same folder.
                if (string.Equals(
                    Path.GetFullPath(userDir).TrimEnd(Path.DirectorySeparatorChar),
                    Path.GetFullPath(deploymentData).TrimEnd(Path.DirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
                    return;

                // Both bootstrap saves are copied whatever "warSails" says, so switching it later
                // finds its save in place.
                foreach (var savName in new[] { "default_new_game.sav", "default_new_game_warsails.sav" })
                    CopyIfAbsent(Path.Combine(deploymentData, "Game Saves", savName),
                                 Path.Combine(userDir, "Game Saves", savName));
                var modConfigDir = DedicatedServer.BannerlordUserData.ResolveModConfigDir(userDir);
                CopyIfAbsent(Path.Combine(deploymentData, ModConfig),
                             Path.Combine(modConfigDir, ModConfig));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[BannerlordCoopServer] could not prepare the data directory " + userDir + " (" + ex.Message + ")");
            }
        }

        private static void CopyIfAbsent(string source, string target)
        {
            // Never overwrites a target file, and a missing source is skipped without a message.
            if (!File.Exists(source) || File.Exists(target))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target);
            Console.WriteLine("[BannerlordCoopServer] " + Path.GetFileName(target) + " copied into " + Path.GetDirectoryName(target));
        }

        // Adds the shipped module ids to "modules" in a config seeded before they
        // existed, once: a marker file beside the config keeps it from happening
        // again. Returns true when the file changed.
        internal static bool AddShippedModules(string configPath, string modulesRoot)
        {
            try
            {
                // The marker lives beside server-config.json, so each data folder is migrated on
                // its own.
                var stampPath = Path.Combine(Path.GetDirectoryName(configPath), ShippedModulesMarker);
                // The ids were added once already, or there is no config to add them to.
                if (File.Exists(stampPath) || !File.Exists(configPath))
                    return false;

                // Nothing is added and no marker is written until every shipped module is staged.
                // A later stage that carries them can still do the one-time addition.
                foreach (var id in ShippedModules)
                    if (!File.Exists(Path.Combine(modulesRoot, id, "SubModule.xml")))
                        return false;   // a stage without the module — nothing is marked

                var text = File.ReadAllText(configPath);
                var adjusted = WithShippedModules(text);
                // A null result means the text couldn't be edited safely. The file is left alone
                // and no marker is written, so the next run tries again.
                if (adjusted is null)
                    return false;

                // An unchanged text still gets the marker below, so an id the operator later
                // removes is not written back.
                var changed = adjusted != text;
                if (changed)
                {
                    ReplaceJsoncFile(configPath, adjusted, JsoncOptions);
                    Console.WriteLine("[BannerlordCoopServer] server-config.json: added the missing Evrilin modules to \"modules\" (" + string.Join(", ", ShippedModules) + " are always on and load whether listed or not)");
                }

                try
                {
                    // Written last, and only once the file is final — a run that could
                    // not write it leaves a config the next run is free to adjust,
                    // possibly with everything already on it.
                    File.WriteAllText(stampPath,
                        "The Evrilin server modules were added to \"modules\" in server-config.json once." + Environment.NewLine
                        + "While this file is here the launcher never adds them again." + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(
                        "[BannerlordCoopServer] WARNING: could not write " + stampPath + " (" + ex.Message
                        + "), so a Evrilin module id removed from \"modules\" is written back on the next start");
                }

                // True tells Resolve to re-read the config so the added ids take part in this
                // launch.
                return changed;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[BannerlordCoopServer] could not add the Evrilin modules to server-config.json (" + ex.Message + ")");
                return false;
            }
        }

        // The config text with the shipped ids added to its "modules" array, or to a
        // new one. The text unchanged when nothing is missing or "modules" is null;
        // null when it can't be edited without risking the file.
        internal static string WithShippedModules(string text)
        {
            // A text the document parser refuses is rejected before the reader walks it, so only
            // readable JSONC reaches the byte offsets below.
            if (!ParsesJsonc(text, JsoncOptions))
                return null;

            var utf8 = System.Text.Encoding.UTF8.GetBytes(text);
            var reader = new Utf8JsonReader(utf8, new JsonReaderOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                return null;

            var entries = new List<string>();   // as the file wrote them
            int arrayEnd = -1;                  // byte after the array's opening '[' or its last entry
            bool arrayHasElements = false;
            bool arrayMalformed = false;
            bool nullValue = false;
            // The loop ends at the root object's EndObject, so only top-level keys are examined
            // and a nested "modules" is never taken.
            while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
            {
                bool isModules = string.Equals(reader.GetString(), "modules", StringComparison.OrdinalIgnoreCase);
                reader.Read(); // the value
                if (!isModules)
                {
                    // For a primitive the value token is already complete; for an object or array,
                    // Skip moves past it so the next Read lands on the next property name.
                    reader.Skip(); // no-op when the value was read whole already
                    continue;
                }

                entries.Clear();
                // A repeated "modules" key: the last occurrence is the one the reader
                // settles on, so only its array counts.
                arrayHasElements = false;
                // Any non-array value, null included, leaves nothing to append to.
                arrayMalformed = reader.TokenType != JsonTokenType.StartArray;
                nullValue = reader.TokenType == JsonTokenType.Null;
                if (arrayMalformed)
                {
                    reader.Skip();
                    continue;
                }

                // Set right after '[' so an empty array still has an insertion point; arrayEnd
                // stays -1 only when no array-valued "modules" key was read.
                arrayEnd = (int)reader.BytesConsumed;
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    if (reader.TokenType == JsonTokenType.String)
                        entries.Add(reader.GetString()?.Trim());
                    // Skip steps over a nested object or array element. Only string entries are
                    // recorded, but any element makes the insertion need a leading comma.
                    reader.Skip();
                    arrayHasElements = true;
                    arrayEnd = (int)reader.BytesConsumed;
                }
            }

            // A non-null non-array "modules" makes the file uneditable here; an explicit null is
            // kept as the operator wrote it.
            if (arrayMalformed)
                return nullValue ? text : null;     // "modules": null is left as written

            var missing = new List<string>();
            foreach (var id in ShippedModules)
                if (!entries.Exists(entry => string.Equals(entry, id, StringComparison.OrdinalIgnoreCase)))
                    missing.Add("\"" + id + "\"");
            // Matching ignores case, so `"dedicatedserver.evrilintools"` counts as present and the
            // text is returned unchanged.
            if (missing.Count == 0)
                return text;   // already there, spellings and all

            var added = string.Join(", ", missing);
            string candidate;
            if (arrayEnd >= 0)
            {
                // Right after '[' on first write, after the last entry otherwise.
                var at = System.Text.Encoding.UTF8.GetString(utf8, 0, arrayEnd).Length;
                // For example, `["Foo"]` becomes `["Foo", "DedicatedServer.EvrilinTools",
                // "DedicatedServer.CoopSaveRescue"]`, and `[]` becomes the two ids with no leading
                // comma.
                candidate = text.Insert(at, (arrayHasElements ? ", " : "") + added);
            }
            else
            {
                // No modules key at all: add one at the file's top level.
                var structureEnd = RootCloseIndex(text);
                if (structureEnd < 0)
                    return null;

                // The added block follows the file's own line endings, so a CRLF file stays CRLF.
                var newline = text.Contains("\r\n") ? "\r\n" : "\n";
                var block = newline
                    + "  // Evrilin server modules, always on whether listed or not." + newline
                    + "  \"modules\": [" + added + "]," + newline;
                // The comma form is tried first and kept only if it parses. A last entry written
                // as `"steam": true }` needs the comma, while `"steam": true, }` would get a
                // double comma and falls back to the bare block.
                var sameEntry = text.Insert(structureEnd, "," + block);
                // Either candidate is checked again by LoadsShippedModules below, so a file this
                // could not edit cleanly still yields null.
                candidate = ParsesJsonc(sameEntry, JsoncOptions) ? sameEntry : text.Insert(structureEnd, block);
            }

            // Whatever was constructed has to leave the list complete and whole as the
            // config reader sees it.
            if (!LoadsShippedModules(candidate))
                return null;

            return candidate;
        }

        // Character index of the root object's closing brace; -1 when the text is not
        // a readable object.
        private static int RootCloseIndex(string text)
        {
            var utf8 = System.Text.Encoding.UTF8.GetBytes(text);
            var reader = new Utf8JsonReader(utf8, new JsonReaderOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
            try
            {
                if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                    return -1;
                // Skip on a StartObject token moves the reader to the matching EndObject, so
                // TokenStartIndex then points at the root's closing brace.
                reader.Skip();
                // The same byte-to-char conversion as in WithShippedModules: TokenStartIndex is a
                // UTF-8 offset, and the returned index is used with string.Insert.
                return System.Text.Encoding.UTF8.GetString(utf8, 0, (int)reader.TokenStartIndex).Length;
            }
            catch (JsonException)
            {
                return -1;
            }
        }

        private static bool LoadsShippedModules(string text)
        {
            try
            {
                var modules = JsonSerializer.Deserialize<DedicatedServer.ServerConfigData>(
                    text, DedicatedServer.ServerConfigData.ReaderOptions)?.Modules;
                // The check uses the same deserializer and options as ReadConfig. Whatever that
                // reader settles on, a repeated key for example, is what has to contain both ids.
                return modules != null && Array.TrueForAll(ShippedModules, id =>
                    Array.Exists(modules, entry => string.Equals(entry?.Trim(), id, StringComparison.OrdinalIgnoreCase)));
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException or NotSupportedException)
            {
                return false;
            }
        }

        internal static void MigrateServerConfig(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return;

                var text = File.ReadAllText(path);
                // A file that doesn't parse throws here, and the catch below leaves it unchanged.
                using var document = JsonDocument.Parse(text, JsoncOptions);
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    return;

                var migrated = text;
                var added = new List<string>();
                foreach (var setting in new[] { "traceTick", "tracePublish", "traceBandits" })
                {
                    bool exists = false;
                    // Key presence ignores case, the same way the existence checks elsewhere
                    // compare ids, so `"TraceTick"` counts as present.
                    foreach (var property in document.RootElement.EnumerateObject())
                    {
                        if (property.Name.Equals(setting, StringComparison.OrdinalIgnoreCase))
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (exists)
                        continue;

                    // A commented-out key is uncommented in place.
                    var commentedKey =
                        "^(?<indent>[\\t ]*)//[\\t ]*(?<setting>\\\""
                        + Regex.Escape(setting)
                        + "\\\"[\\t ]*:[\\t ]*)(?<value>true|false)"
                        + "(?<rest>[\\t ]*,?.*)$";
                    // Multiline makes ^ and $ match per line. On a CRLF file the "rest" group
                    // keeps the \r, because . stops only at \n.
                    var commented = Regex.Match(
                        migrated, commentedKey,
                        RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    if (commented.Success)
                    {
                        var runtimeIndent =
                            commented.Groups["indent"].Value
                            + commented.Groups["setting"].Value
                            + commented.Groups["value"].Value
                            + commented.Groups["rest"].Value;
                        // Only the first commented-out line for a setting is uncommented.
                        migrated = migrated.Remove(commented.Index, commented.Length)
                                   .Insert(commented.Index, runtimeIndent);
                    }
                    else
                    {
                        added.Add(setting);
                    }
                }

                if (added.Count > 0)
                {
                    // The close brace is looked up in the already uncommented text, because the
                    // removals above shift every index.
                    var closeIndex = RootCloseIndex(migrated);
                    if (closeIndex < 0)
                        return;

                    var newline = text.Contains("\r\n") ? "\r\n" : "\n";
                    var addition = newline
                                   + "  // Diagnostics. Only enable when asked to capture logs for a bug report."
                                   + newline
                                   + string.Join(newline, added.ConvertAll(key => "  \"" + key + "\": false,"))
                                   + newline;

                    // A separating comma is needed unless the last entry already ends in one.
                    var separatedAddition = migrated.Insert(closeIndex, "," + addition);
                    var atEntryStart = migrated.Insert(closeIndex, addition);
                    migrated = ParsesJsonc(separatedAddition, JsoncOptions)
                        ? separatedAddition
                        : atEntryStart;
                }

                // A file that already has all three keys is never rewritten, so its timestamp and
                // formatting stay as they are.
                if (migrated == text)
                    return;

                // Migrate only a document the reader actually accepts.
                if (!ParsesJsonc(migrated, JsoncOptions))
                    return;

                ReplaceJsoncFile(path, migrated, JsoncOptions);
                Console.WriteLine("[BannerlordCoopServer] server-config.json migrated in place: diagnostics activated");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(
                    "[BannerlordCoopServer] could not migrate server-config.json (" + ex.Message
                    + ") — the existing file was left unchanged");
            }
        }

        private static bool ParsesJsonc(string text, JsonDocumentOptions options)
        {
            try
            {
                using var _ = JsonDocument.Parse(text, options);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void ReplaceJsoncFile(string path, string contents, JsonDocumentOptions options)
        {
            // The temp file sits beside the target so File.Replace works within one volume. The
            // GUID keeps two launches from sharing a temp name.
            var temporaryPath = path + ".migration-" + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(temporaryPath, contents);
                // What landed on disk is parsed again before it replaces the live config.
                if (!ParsesJsonc(File.ReadAllText(temporaryPath), options))
                    throw new InvalidDataException("temporary migrated config did not parse");

                // A null backup path means no backup copy of the old config is kept.
                File.Replace(temporaryPath, path, null);
            }
            finally
            {
                // After a successful Replace the temp file is gone; this cleans up only when
                // writing, checking or replacing failed.
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);
            }
        }

        private static string ResolveDotnet(string root)
        {
            // The bundled runtime wins over any system install.
            var bundled = Path.Combine(root, "dotnet", DotnetExe);
            if (File.Exists(bundled))
                return bundled;

            var dotnetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT");
            if (!string.IsNullOrEmpty(dotnetRoot))
            {
                var p = Path.Combine(dotnetRoot, DotnetExe);
                if (File.Exists(p))
                    return p;
            }

            // ProgramW6432 comes first so a 32-bit process still finds the 64-bit Program Files.
            foreach (var programFiles in new[]
                     {
                         Environment.GetEnvironmentVariable("ProgramW6432"),
                         Environment.GetEnvironmentVariable("ProgramFiles"),
                         "C:\\Program Files",
                     })
            {
                if (string.IsNullOrEmpty(programFiles))
                    continue;
                var p = Path.Combine(programFiles, "dotnet", DotnetExe);
                if (File.Exists(p))
                    return p;
            }

            var onPath = Environment.GetEnvironmentVariable("PATH") ?? "";
            foreach (var dir in onPath.Split(Path.PathSeparator))
            {
                if (string.IsNullOrEmpty(dir))
                    continue;
                // A bare "dotnet" leaves the lookup to the OS at start, and it makes UsingBundled
                // false.
                if (File.Exists(Path.Combine(dir.Trim(), DotnetExe)))
                    return "dotnet";
            }

            return null;
        }
    }
}
