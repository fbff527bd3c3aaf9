using System.Diagnostics;

/// <summary>The staged deployment that the build writes to stage/, and its engine started with a module list.</summary>
internal static class StagedEngine
{
    /// <summary>The checkout's root, beside the solution.</summary>
    internal static string Root
    {
        get
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BannerlordCoop.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
            return root;
        }
    }

    internal static string Stage => Path.Combine(Root, "stage");

    /// <summary>Copies every file under source to target, but those under its folder named except.</summary>
    internal static void Copy(string source, string target, string? except = null)
    {
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, file);
            if (except != null && relative.StartsWith(except + Path.DirectorySeparatorChar))
                continue;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(target, relative))!);
            File.Copy(file, Path.Combine(target, relative));
        }
    }

    /// <summary>What the action writes to the console.</summary>
    internal static string Logged(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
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
