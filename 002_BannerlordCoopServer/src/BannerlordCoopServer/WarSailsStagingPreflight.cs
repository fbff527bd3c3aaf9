namespace BannerlordCoopServer;

/// <summary>
/// War Sails' presence in the staged server: the NavalDLC module, its campaign map data, the
/// library carrying a virtual Version.xml and the War Sails blank save. Each part that is not
/// ready is reported before the native console opens, because the native's own load error does
/// not explain what is missing. Warning only: starting anyway is sometimes what an operator wants,
/// and the game's refusal is the backstop.
/// </summary>
internal static class WarSailsStagingPreflight
{
    private const string ServerDirectory = "Win64_Shipping_Server";

    private const string NavalModuleDll = "NavalDLC.dll";
    private const string NavalMapPointsFile = "naval_map_points.txt";

    private const string LibraryDll = "TaleWorlds.Library.dll";

    /// <summary>
    /// The bytes that precede an embedded <c>Version.xml</c> resource.
    /// </summary>
    private static readonly byte[] VirtualVersionXml =
    {
        0x01, 0x00, 0x0B,
        (byte)'V', (byte)'e', (byte)'r', (byte)'s', (byte)'i', (byte)'o', (byte)'n',
        (byte)'.', (byte)'x', (byte)'m', (byte)'l',
    };

    /// <summary>
    /// One "name: found" entry per part that is not Ready, such as "NavalDLC module: not staged".
    /// An empty list means nothing to warn about.
    /// </summary>
    internal static List<string> FindGaps(
        string serverBin, string modulesRoot, bool warSails)
    {
        var gaps = new List<string>();
        // With War Sails off, only the library is checked, and only when a NavalDLC folder was
        // staged anyway.
        foreach (var part in warSails ? ReadParts(serverBin, modulesRoot) : ReadOffParts(serverBin, modulesRoot))
        {
            if (part.State != PartState.Ready)
                gaps.Add($"{part.Name}: {part.Found}");
        }
        return gaps;
    }

    /// <summary>
    /// FindGaps only tests for Ready. Absent versus Partial affects no decision, only the wording
    /// of the text.
    /// </summary>
    private enum PartState
    {
        Absent,
        Partial,
        Ready,
    }

    private readonly record struct Part(string Name, PartState State, string Found);

    private static Part[] ReadParts(string serverBin, string modulesRoot)
    {
        var navalModule = Path.Combine(modulesRoot, "NavalDLC");

        return new[]
        {
            ReadModule(navalModule),
            ReadMap(Path.Combine(navalModule, "SceneObj", "Main_map")),
            ReadLibrary(Path.Combine(serverBin, LibraryDll)),
            ReadBlank(Path.Combine(serverBin, "default_new_game_warsails.sav")),
        };
    }

    // With War Sails off, only a staged NavalDLC folder makes the library worth checking.
    private static Part[] ReadOffParts(string serverBin, string modulesRoot)
    {
        if (!Directory.Exists(Path.Combine(modulesRoot, "NavalDLC")))
            return Array.Empty<Part>();

        return new[] { ReadLibrary(Path.Combine(serverBin, LibraryDll)) };
    }

    private static Part ReadModule(string module)
    {
        if (!Directory.Exists(module))
            return new Part("NavalDLC module", PartState.Absent, "not staged");

        var hasPackage = File.Exists(Path.Combine(module, "SubModule.xml"));
        var hasServerAssembly = File.Exists(Path.Combine(module, "bin", ServerDirectory, NavalModuleDll));
        if (!hasPackage || !hasServerAssembly)
        {
            return new Part(
                "NavalDLC module",
                PartState.Partial,
                @"incomplete (needs SubModule.xml and bin/Win64_Shipping_Server/NavalDLC.dll)");
        }

        return new Part("NavalDLC module", PartState.Ready, "staged");
    }

    private static Part ReadMap(string map)
    {
        if (!File.Exists(Path.Combine(map, NavalMapPointsFile)))
            return new Part("NavalDLC Main_map", PartState.Absent, "not staged");

        return new Part("NavalDLC Main_map", PartState.Ready, "staged");
    }

    private static Part ReadLibrary(string library)
    {
        // Missing counts as Partial rather than Absent. Either way it is reported as a gap.
        if (!File.Exists(library))
            return new Part(LibraryDll, PartState.Partial, "missing");

        // The tag may sit anywhere, so look at the whole assembly rather than its head.
        if (File.ReadAllBytes(library).AsSpan().IndexOf(VirtualVersionXml) < 0)
            return new Part(LibraryDll, PartState.Absent, "has no virtual Version.xml");

        // The whole file is read into memory for the search, so the check costs the assembly's
        // full size.
        return new Part(LibraryDll, PartState.Ready, "has the virtual Version.xml");
    }

    private static Part ReadBlank(string blank)
    {
        const string blankName = "default_new_game_warsails.sav";
        if (!File.Exists(blank))
            return new Part("War Sails blank", PartState.Absent, $"no {blankName}");

        // A null result, like a module list without NavalDLC, counts as made without NavalDLC.
        var referenced = DedicatedServer.SaveModulePreflight.ReadSaveModules(blank);
        if (!(referenced?.Contains("NavalDLC") ?? false))
            return new Part("War Sails blank", PartState.Partial, $"{blankName} was made without NavalDLC");

        return new Part("War Sails blank", PartState.Ready, "made with NavalDLC");
    }
}
