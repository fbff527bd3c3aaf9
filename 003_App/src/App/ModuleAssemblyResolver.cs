/*
 * Pins the runtime to one exact set of module assemblies. ModuleManifest maps each assembly name
 * to an expected SHA-256 digest. ModuleVerifier first checks every already-loaded assembly with
 * one of those names: it must not be dynamic, duplicated, or located outside
 * CoopDriver.ModuleBinPath. It then hashes each file; Verify also loads it and rechecks where it
 * came from, while VerifyLoaded hashes whichever copy is loaded. Any mismatch goes to Fail, which
 * prints the pinned version and shuts the process down with exit code 4. AssemblyLoader is a
 * separate, lock-guarded cache that maps names to assemblies over a path resolver and a load
 * delegate.
 */
using DedicatedServer;
using App.Checks;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using Serilog;

namespace App
{
    internal sealed class AssemblyLoader
    {
        private readonly ModPathResolver resolver;
        private readonly Func<string, Assembly> loader;
        /// <summary>
        /// Keys compare case-insensitively, so "Native" and "native" share one entry, and entries
        /// are never removed.
        /// </summary>
        private readonly Dictionary<string, Assembly> cache = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
        private readonly object sync = new object();

        internal AssemblyLoader(ModPathResolver pathResolver, Func<string, Assembly> load)
        {
            resolver = pathResolver;
            loader = load;
        }

        internal static bool TryReadFlag(Func<string, object> readSetting)
        {
            // Only a boxed bool true counts. A null, the string "true" or any other type yields
            // false.
            return readSetting("UseInAppRootAssemblyResolver") is bool boolValue && boolValue;
        }

        internal Assembly ResolveAssembly(string name)
        {
            if (name == null)
            {
                return null;
            }
            // The lock spans lookup, path resolution and loading, so two threads asking for the
            // same name load it only once.
            lock (sync)
            {
                if (cache.TryGetValue(name, out Assembly cached))
                {
                    return cached;
                }
                string path = resolver.Resolve(name);
                // An unresolved name is not cached, so a later call tries the resolver again.
                if (path == null)
                {
                    return null;
                }
                Assembly loaded = loader(path);
                // Whatever the loader returns, null included, is cached, so a name whose path
                // resolved is loaded at most once.
                cache[name] = loaded;
                return loaded;
            }
        }
    }

    internal static class ModuleVerifier
    {
        private const int VersionMismatchExitCode = 4;
        internal static void Verify()
        {
            Dictionary<string, string> expected = ModuleManifest.ExpectedHashes();
            // Runs before this loop loads anything, so copies already present from elsewhere are
            // caught first.
            CheckLoadedAssemblies(expected);
            foreach (KeyValuePair<string, string> item in expected)
            {
                string path = Path.Combine(DedicatedServer.CoopDriver.ModuleBinPath, item.Key + ".dll");
                if (!File.Exists(path))
                {
                    // Fail ends the process through Environment.Exit, which never returns, so the
                    // hash and load steps only run when the file exists.
                    Fail("Required module assembly is missing: " + path);
                }
                string hash = ComputeSha256(path);
                if (!string.Equals(hash, item.Value, StringComparison.OrdinalIgnoreCase))
                {
                    Fail($"{item.Key} has SHA-256 {hash}, expected {item.Value}.");
                }
                // The assembly is loaded only after its file passed the hash check, and its
                // reported location must be that same file.
                Assembly loaded = DedicatedServer.CoopDriver.EnsureLoaded(item.Key);
                if (!IsSamePath(loaded.Location, path))
                {
                    Fail($"{item.Key} loaded from {loaded.Location}, expected executable-relative path.");
                }
            }
            // With the current constants this prints "Bannerlord Co-op v0.1.8"; an empty
            // ProductName would drop both the name and its trailing space.
            Console.WriteLine($"[VersionLock] Verified runtime identities against {(ModuleManifest.ProductName.Length == 0 ? "" : ModuleManifest.ProductName + " ")}{ModuleManifest.ModVersion} ({DedicatedServer.CoopDriver.ModuleBinPath}).");
        }

        internal static void VerifyLoaded()
        {
            Dictionary<string, string> expected = ModuleManifest.ExpectedHashes();
            CheckLoadedAssemblies(expected);
            foreach (KeyValuePair<string, string> item in expected)
            {
                // Nothing is loaded here. The hash is taken of the file at the loaded copy's
                // Location, wherever that is, and the path rule was already enforced by
                // CheckLoadedAssemblies.
                Assembly loaded = FindLoadedAssembly(item.Key);
                if (loaded == null)
                {
                    Fail(item.Key + " is not loaded.");
                }
                string hash = ComputeSha256(loaded.Location);
                if (!string.Equals(hash, item.Value, StringComparison.OrdinalIgnoreCase))
                {
                    Fail($"{item.Key} has SHA-256 {hash}, expected {item.Value}.");
                }
            }
        }

        private static void CheckLoadedAssemblies(Dictionary<string, string> expected)
        {
            Dictionary<string, string> seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                string name = assembly.GetName().Name;
                // Both callers pass the case-insensitive dictionary from ExpectedHashes, so
                // "native" also matches the "Native" entry.
                if (name == null || !expected.ContainsKey(name))
                {
                    continue;
                }
                if (assembly.IsDynamic)
                {
                    Fail("Required module assembly is dynamic: " + name);
                }
                // Two loaded assemblies with the same simple name, for example from different load
                // contexts, fail with both locations in the message.
                if (seen.TryGetValue(name, out string value))
                {
                    Fail($"Duplicate required module assembly {name}: {value} and {assembly.Location}.");
                }
                seen[name] = assembly.Location;
                string path = Path.Combine(DedicatedServer.CoopDriver.ModuleBinPath, name + ".dll");
                if (!IsSamePath(assembly.Location, path))
                {
                    Fail($"{name} is {assembly.Location}, expected executable-relative path.");
                }
            }
        }

        private static Assembly FindLoadedAssembly(string name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                // Returns the first match in GetAssemblies order; duplicates are rejected earlier
                // by CheckLoadedAssemblies.
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        private static string ComputeSha256(string path)
        {
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                using FileStream inputStream = File.OpenRead(path);
                // Gives 64 uppercase hex digits; callers compare against the manifest ignoring
                // case.
                return Convert.ToHexString(sha.ComputeHash(inputStream));
            }
        }

        private static bool IsSamePath(string first, string second)
        {
            // Assemblies loaded from bytes report an empty Location, so they never match a path
            // and count as a mismatch.
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            {
                return false;
            }
            // Relative paths are resolved against the current directory, and the comparison
            // ignores case even on case-sensitive file systems.
            return string.Equals(Path.GetFullPath(first), Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase);
        }

        private static void Fail(string message)
        {
            Console.WriteLine("[VersionLock] FATAL: " + message);
            Console.WriteLine($"[VersionLock] This build is pinned to {ModuleManifest.ModVersion}. Install the Windows release matching that exact Bannerlord version.");
            ExitScheduler.Shutdown(VersionMismatchExitCode);
        }
    }

    internal static class ModuleManifest
    {
        internal const string ModVersion = "v0.1.8";

        internal const string ProductName = "Bannerlord Co-op";

        /// <summary>
        /// A new dictionary is built on each call, so a caller that changes it affects no other
        /// caller; it holds four entries.
        /// </summary>
        internal static Dictionary<string, string> ExpectedHashes() => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["TaleWorlds.MountAndBlade"] = "1F8FA18885141FC3429A6D1929E7503065F37AEBB7E5A92EBC607B7F95258E3C",
            ["Solromex.Bannerlord.Server.ImguiRendering"] = "30E872A1666CCC18E41D9B0E665414EDDB53AC502F3FB686E5C68856A141E1F5",
            ["Native"] = "6C7EB3AE6315FD2214EB395E44A28DA8D277B949434F2B83050DA7E4C06BA4E9",
            ["SandBoxCore"] = "46BFEE75FA0C94E7C1ED875BE44948E3C69E2B751D4C1CE3CD4C78D7E9E8D579"
        };
    }
}
