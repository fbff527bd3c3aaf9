using System.Diagnostics;

/// <summary>The staged deployment that the build writes to stage/, and its engine started with a module list.</summary>
internal static class StagedEngine
{
    internal static string Stage
    {
        get
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BannerlordCoop.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
            return Path.Combine(root, "stage");
        }
    }

    /// <summary>Starts the starter of the engine folder (the stage's by default) as the launcher does.</summary>
    internal static Process Start(string modules, IDictionary<string, string?>? environment = null, string? engine = null)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.Combine(engine ?? Path.Combine(Stage, "engine"), "bin", "Win64_Shipping_Server"),
            RedirectStandardOutput = true,
        };
        foreach (var arg in (string[])["TaleWorlds.Starter.DotNetCore.dll", "_MODULES_*" + modules + "*_MODULES_", "/dedicatedcustomserver", "7210", "EU", "0"])
            psi.ArgumentList.Add(arg);
        foreach (var (name, value) in environment ?? new Dictionary<string, string?>())
            psi.Environment[name] = value;
        return Process.Start(psi)!;
    }

    /// <summary>The first line the engine prints that holds the text (null when it ends first or takes a minute), then stops it.</summary>
    internal static string? FirstLine(string modules, string text, IDictionary<string, string?>? environment = null, string? engine = null)
    {
        using var process = Start(modules, environment, engine);
        var line = Task.Run(() =>
        {
            string? read;
            while ((read = process.StandardOutput.ReadLine()) != null && !read.Contains(text)) { }
            return read;
        });
        var seen = line.Wait(60_000);
        process.Kill(true);
        return seen ? line.Result : null;
    }
}
