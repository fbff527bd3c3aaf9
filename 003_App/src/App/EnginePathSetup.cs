/*
 * Registers a resolver for the engine user data directory unless one is already set, so an earlier
 * registration wins; the resolver answers only when the platform file helper is the PC one.
 */
using System;
using System.IO;
using DedicatedServer;
using TaleWorlds.Library;

namespace App;

internal static class EnginePathSetup
{
    public static void RegisterEngineResolver()
    {
        if (BannerlordUserData.EngineResolver == null)
        {
            BannerlordUserData.EngineResolver = ResolveFromEngine;
        }
    }

    private static string? ResolveFromEngine()
    {
        IPlatformFileHelper platformFileHelper = TaleWorlds.Library.Common.PlatformFileHelper;
        if (platformFileHelper is not PlatformFileHelperPC)
        {
            return null;
        }

        string? current = platformFileHelper.GetFileFullPath(
            new PlatformFilePath(new PlatformDirectoryPath(PlatformFileType.User, string.Empty), string.Empty));
        // A null or empty path gives null; trailing separators of either kind are all trimmed.
        return string.IsNullOrEmpty(current)
            ? null
            : current.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
