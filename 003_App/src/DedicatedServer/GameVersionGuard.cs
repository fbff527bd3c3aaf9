/*
 * Installs Harmony patches that replace or normalize game and save version values which the load
 * decisions mark unusable. Apply first reads a fallback version from the SubModule.xml of the
 * module named by Protocol.NativeModuleName and stores it in a static field that every patch
 * reads, before any patch is installed. Parsed parameter versions and values assigned to the
 * last-loaded version fall back when unusable, and loaded and cloned metadata versions pass
 * through the normalizer. The version-update flag is recomputed, and the campaign's used-version
 * list is repaired after saved stats are determined.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using App;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;

namespace DedicatedServer;

internal static class GameVersionGuard
{
    private static ApplicationVersion _fallback;

    public static void Apply(Harmony harmony)
    {
        _fallback = ReadNativeModuleVersion();
        harmony.Patch(
            AccessTools.Method(typeof(ApplicationVersion), "FromParametersFile"),
            postfix: new HarmonyMethod(typeof(GameVersionGuard), nameof(FromParametersFilePostfix)));
        // Looked up by name string, so when the type or method is absent loadMethod is null and
        // this patch and its log line are skipped.
        MethodInfo loadMethod = AccessTools.Method("TaleWorlds.SaveSystem.MetaDataLoadStrategy:LoadLastLoadedVersion");
        if (loadMethod != null)
        {
            harmony.Patch(loadMethod, postfix: new HarmonyMethod(typeof(GameVersionGuard), nameof(SaveVersionPostfix)));
            Console.WriteLine($"{Protocol.LogPrefix}MetaDataLoadStrategy normalizer patched: " + $"{DedicatedServerLoadDecisions.NormalizedSaveVersion}.");
        }

        MethodInfo lastLoadedSetter = AccessTools.PropertySetter(typeof(MBSaveLoad), nameof(MBSaveLoad.LastLoadedGameVersion));
        if (lastLoadedSetter != null)
        {
            harmony.Patch(
                lastLoadedSetter,
                prefix: new HarmonyMethod(typeof(GameVersionGuard), nameof(LastLoadedVersionPrefix)));
            Console.WriteLine($"{Protocol.LogPrefix}MBSaveLoad.LastLoadedGameVersion is normalized before save metadata initialization.");
        }

        // The same normalizing postfix also covers metadata clones, so copies of the last-loaded
        // metadata carry a normalized version.
        harmony.Patch(
            AccessTools.Method(typeof(MetaDataExtensions), nameof(MetaDataExtensions.Clone)),
            postfix: new HarmonyMethod(typeof(GameVersionGuard), nameof(SaveVersionPostfix)));

        Console.WriteLine($"{Protocol.LogPrefix}Last-loaded save metadata clone normalizer patched: " + $"{DedicatedServerLoadDecisions.NormalizedSaveVersion}.");

        harmony.Patch(
            AccessTools.PropertyGetter(typeof(MBSaveLoad), nameof(MBSaveLoad.IsUpdatingGameVersion)),
            postfix: new HarmonyMethod(typeof(GameVersionGuard), nameof(IsUpdatingGameVersionPostfix)));

        Console.WriteLine($"{Protocol.LogPrefix}MBSaveLoad.LastLoadedGameVersion is normalized before save metadata initialization. available fallback: {_fallback}.");

        // Unlike the optional targets above, this one is required: a missing method throws
        // MissingMethodException and no later patch is installed.
        MethodInfo determineSavedStats = AccessTools.Method(
            typeof(Campaign),
            nameof(Campaign.DetermineSavedStatsForGameVersionChange))
            ?? throw new MissingMethodException(typeof(Campaign).FullName, nameof(Campaign.DetermineSavedStatsForGameVersionChange));
        harmony.Patch(
            determineSavedStats,
            postfix: new HarmonyMethod(typeof(GameVersionGuard), nameof(DetermineSavedStatsPostfix)));
        Console.WriteLine($"{Protocol.LogPrefix}used game version migration guard bound to Campaign.DetermineSavedStatsForGameVersionChange.");

        if (IsUnusable(MBSaveLoad.CurrentVersion))
        {
            Console.WriteLine($"{Protocol.LogPrefix}save version fallback available: {_fallback}");
        }

        Console.WriteLine($"{Protocol.LogPrefix}MBSaveLoad.CurrentVersion {MBSaveLoad.CurrentVersion}");
    }

    private static void FromParametersFilePostfix(ref ApplicationVersion __result)
    {
        if (IsUnusable(__result))
        {
            __result = _fallback;
        }
    }

    /// <summary>
    /// As a prefix on the setter, rewriting the ref argument changes the value stored, so an
    /// unusable version is replaced before LastLoadedGameVersion holds it.
    /// </summary>
    private static void LastLoadedVersionPrefix(ref ApplicationVersion value)
    {
        if (IsUnusable(value))
        {
            value = _fallback;
        }
    }

    private static void SaveVersionPostfix(ref ApplicationVersion __result)
    {
        __result = DedicatedServerLoadDecisions.NormalizeSaveVersion(__result);
    }

    /// <summary>
    /// Overrides the engine's answer entirely, recomputing it from the last-loaded version, the
    /// current version and the fallback.
    /// </summary>
    private static void IsUpdatingGameVersionPostfix(ref bool __result)
    {
        __result = DedicatedServerLoadDecisions.IsGameVersionMigration(
            MBSaveLoad.LastLoadedGameVersion,
            MBSaveLoad.CurrentVersion,
            _fallback);
    }

    /// <summary>
    /// Matches entries by the text of the empty version and edits the campaign's used-version list
    /// in place.
    /// </summary>
    private static void DetermineSavedStatsPostfix(Campaign __instance)
    {
        ApplicationVersion invalidVersion = ApplicationVersion.Empty;
        string invalidText = invalidVersion.ToString();
        string fallbackText = _fallback.ToString();
        MBReadOnlyList<string> usedGameVersions = __instance.UsedGameVersions;
        int replaced = 0;
        // Walks backwards so RemoveAt only shifts entries that were already visited.
        for (int i = usedGameVersions.Count - 1; i >= 0; i--)
        {
            if (!string.Equals(usedGameVersions[i], invalidText, StringComparison.Ordinal))
            {
                continue;
            }

            // An empty entry next to a fallback entry is dropped rather than duplicated; for
            // example [E, E] becomes [F]: the last E is rewritten first, then the first E sees F
            // beside it and is removed.
            if ((i > 0 && string.Equals(usedGameVersions[i - 1], fallbackText, StringComparison.Ordinal))
                || (i + 1 < usedGameVersions.Count && string.Equals(usedGameVersions[i + 1], fallbackText, StringComparison.Ordinal)))
            {
                usedGameVersions.RemoveAt(i);
            }
            else
            {
                usedGameVersions[i] = fallbackText;
            }

            replaced++;
        }

        if (replaced > 0)
        {
            Console.WriteLine($"{Protocol.LogPrefix}normalized {replaced} invalid used game version entries to {fallbackText}");
        }
    }

    private static bool IsUnusable(ApplicationVersion version)
    {
        return DedicatedServerLoadDecisions.UnsupportedApplicationVersion(version);
    }

    /// <summary>
    /// Resolves the path two levels above the working directory; an unreadable file, unparsable XML
    /// or version, or a missing or empty value all end in the Protocol fallback constant.
    /// </summary>
    private static ApplicationVersion ReadNativeModuleVersion()
    {
        try
        {
            string path = Path.Combine(
                Directory.GetCurrentDirectory(),
                "..",
                "..",
                "Modules",
                Protocol.NativeModuleName,
                "SubModule.xml");
            var document = new XmlDocument();
            document.Load(path);
            // Each step is null-conditional, so a missing Version node or value attribute gives
            // null instead of throwing.
            string? value = document.SelectSingleNode("/Module/Version")?.Attributes?["value"]?.Value;
            if (!string.IsNullOrEmpty(value))
            {
                return ApplicationVersion.FromString(value);
            }
        }
        catch
        {
        }

        return ApplicationVersion.FromString(Protocol.FallbackBannerlordVersion);
    }
}
