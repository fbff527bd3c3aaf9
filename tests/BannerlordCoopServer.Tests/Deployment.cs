/*
 * Builds a throwaway server layout under a temporary root for LaunchPlan tests. The layout has an
 * engine bin folder, module folders each with a SubModule.xml and empty DLLs, and an optional
 * blank save, and the data folder is exported through COOP_DATA_DIR. Resolve prepends --data-dir
 * to the options and passes them with the root to LaunchPlan.Resolve. Dispose clears the variable
 * and deletes the root, so each test should hold an instance in a using.
 */
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BannerlordCoopServer.Tests;

/// <summary>A deployment laid out in a temporary folder the way LaunchPlan expects it.</summary>
internal sealed class Deployment : IDisposable
{
    /// <summary>
    /// Each instance gets its own new folder with a "ds-" prefix.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("ds-").FullName;
    public string ServerBin => Path.Combine(Root, "engine", "bin", "Win64_Shipping_Server");
    public string Modules => Path.Combine(Root, "engine", "Modules");
    public string Data => Path.Combine(Root, "data");

    public Deployment(bool engine = true, bool blankSave = true)
    {
        // mod-config.json is looked up in the data folder, never in the user's Documents.
        Environment.SetEnvironmentVariable("COOP_DATA_DIR", Data);
        Directory.CreateDirectory(ServerBin);
        // With engine false the starter DLL is left out, so a plan can be resolved against a
        // layout with no engine.
        if (engine)
            File.WriteAllText(Path.Combine(ServerBin, "TaleWorlds.Starter.DotNetCore.dll"), "");
        Module("Coop");
        Module("DedicatedServer.EvrilinTools", "Evrilin.dll");
        File.WriteAllText(Path.Combine(Modules, "DedicatedServer.EvrilinTools", "evrilin-server-tools.default.json"), "{}");
        Module("DedicatedServer.CoopSaveRescue", "CoopSaveRescue.dll");
        if (blankSave)
            Save(Path.Combine(Root, "server-data", "Game Saves", "default_new_game.sav"), "Native;SandBox");
    }

    public void Module(string id, params string[] dlls)
    {
        var dir = Path.Combine(Modules, id, "bin", "Win64_Shipping_Server");
        Directory.CreateDirectory(dir);
        var subModules = new StringBuilder();
        foreach (var dll in dlls)
        {
            File.WriteAllText(Path.Combine(dir, dll), "");
            // Each DLL becomes one SubModule entry, so a module given no DLLs, such as Coop, gets
            // an empty SubModules element.
            subModules.Append($"<SubModule><DLLName value=\"{dll}\"/></SubModule>");
        }
        File.WriteAllText(Path.Combine(Modules, id, "SubModule.xml"),
            $"<Module><Id value=\"{id}\"/><SubModules>{subModules}</SubModules></Module>");
    }

    /// <summary>
    /// Writes a 4-byte little-endian length followed by that many UTF-8 bytes of JSON. For
    /// "Native;SandBox" the JSON {"List":{"Modules":"Native;SandBox"}} is 37 bytes.
    /// </summary>
    public static void Save(string path, string modules)
    {
        var meta = Encoding.UTF8.GetBytes("{\"List\":{\"Modules\":\"" + modules + "\"}}");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write(meta.Length);
        writer.Write(meta);
    }

    public void Write(string relative, string text)
    {
        var path = Path.Combine(Data, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    public string Read(string relative) => File.ReadAllText(Path.Combine(Data, relative));

    /// <summary>
    /// --data-dir comes first, so every plan points at this deployment's data folder, with the
    /// test's own arguments after it.
    /// </summary>
    public LaunchPlan Resolve(out int exitCode, params string[] args) =>
        LaunchPlan.Resolve(Options.Parse(["--data-dir", Data, .. args]), Root, out exitCode);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("COOP_DATA_DIR", null);
        // A root that cannot be deleted because of an IOException is left behind rather than
        // failing the test's disposal.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
