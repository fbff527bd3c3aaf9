using System.Reflection;

namespace BannerlordCoopServer;

/// <summary>Resolves the engine's user-data folder through the dedicated bin's
/// TaleWorlds.Library, by reflection, and installs that resolver for the dedicated
/// server. If the library is missing or the lookup fails, the built-in default is
/// used.</summary>
internal static class EngineUserData
{
    /// <summary>
    /// The first resolver installed wins, and a missing library leaves the built-in default in
    /// place. The resolver is lazy: the library is loaded only when the resolver is invoked.
    /// </summary>
    public static void Install(string serverBin)
    {
        if (DedicatedServer.BannerlordUserData.EngineResolver != null)
        {
            return;
        }
        string libraryDll = Path.Combine(serverBin, "TaleWorlds.Library.dll");
        if (!File.Exists(libraryDll))
        {
            return;
        }
        DedicatedServer.BannerlordUserData.EngineResolver = () => Resolve(libraryDll);
    }

    /// <summary>
    /// Returns null both when a type or method is absent and when anything throws; only the
    /// exception case is logged. Every null means the caller falls back to its default.
    /// </summary>
    static string? Resolve(string libraryDll)
    {
        try
        {
            var assembly = Assembly.LoadFrom(libraryDll);
            var helperType = assembly.GetType("TaleWorlds.Library.PlatformFileHelperPC");
            var helperApi = assembly.GetType("TaleWorlds.Library.IPlatformFileHelper");
            var directoryType = assembly.GetType("TaleWorlds.Library.PlatformDirectoryPath");
            var filePathType = assembly.GetType("TaleWorlds.Library.PlatformFilePath");
            var fileTypeEnum = assembly.GetType("TaleWorlds.Library.PlatformFileType");
            var getFullPath = helperApi?.GetMethod("GetFileFullPath");
            if (helperType == null || directoryType == null || filePathType == null || fileTypeEnum == null || getFullPath == null)
            {
                return null;
            }

            // The engine's own helper computes the path of an empty file name in the
            // User folder, i.e. the folder itself.
            var helper = Activator.CreateInstance(helperType, new object[] { "Mount and Blade II Bannerlord" });
            // An empty file name in the User folder resolves to the folder itself.
            var directory = Activator.CreateInstance(directoryType, new object[] { Enum.Parse(fileTypeEnum, "User"), String.Empty });
            var filePath = Activator.CreateInstance(filePathType, new object?[] { directory, String.Empty });
            return getFullPath.Invoke(helper, new object?[] { filePath }) as string;
        }
        catch (Exception exception)
        {
            Console.WriteLine("[BannerlordCoopServer] could not resolve the user-data folder through the engine's TaleWorlds.Library (" + exception.Message + ") — using the built-in default");
            return null;
        }
    }
}
