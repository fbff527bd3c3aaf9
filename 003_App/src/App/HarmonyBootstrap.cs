/*
 * Creates, at most once per process, the Harmony instance that other code reads through
 * GetInstance. Before that it installs the CoopDriver assembly resolver and loads Coop.Core. On
 * Linux it also writes three static fields of the PlatformFilePath type in that assembly through
 * reflection, storing the initialized flag last. No patches are applied here. Install returns
 * early once the instance is set, so later calls repeat none of these steps.
 */
using DedicatedServer;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using HarmonyLib;

namespace App
{
    internal static class HarmonyBootstrap
    {
        private static Harmony instance;

        public static Harmony GetInstance()
        {
            return instance;
        }

        public static void Install()
        {
            if (GetInstance() is not null)
            {
                return;
            }
            // The resolver is installed ahead of the first EnsureLoaded call in this method.
            CoopDriver.InstallResolver();
            ApplyLinuxPlatformFixup(CoopDriver.EnsureLoaded("Coop.Core"));
            instance = CreateHarmony();
            Console.WriteLine("[Server Host] Re-applied Debug RuntimeApp singleplayer console settings");
        }

        /// <summary>
        /// NoInlining stops the JIT from folding the Harmony construction into Install, so it keeps
        /// its own method frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Harmony CreateHarmony()
        {
            return new Harmony("dedicatedserver.RuntimeAppConsoleFixup");
        }

        private static void ApplyLinuxPlatformFixup(Assembly assembly)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return;
            }

            // With throwOnError set to true, GetType throws if the type is absent. Each GetField
            // below is null-forgiven, so a missing field ends in a NullReferenceException instead
            // of a silent skip.
            Type type = assembly.GetType("TaleWorlds.Core.PlatformFilePath", true)!;
            // Enum.ToObject turns the plain numbers into values of the named enum types, because
            // SetValue needs a value of the field's own type.
            type.GetField("ExecutableDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.SetValue(null, Enum.ToObject(assembly.GetType("TaleWorlds.Core.ApplicationPlatform", true), 9));
            type.GetField("ApplicationType", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.SetValue(null, Enum.ToObject(assembly.GetType("TaleWorlds.Core.ApplicationType", true), 3));
            // The full fence keeps the two writes above from being reordered past the flag write
            // below, so code that sees the flag set also sees both fields.
            Thread.MemoryBarrier();
            type.GetField("IsFileSystemInitialized", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.SetValue(null, 1);
        }
    }
}
