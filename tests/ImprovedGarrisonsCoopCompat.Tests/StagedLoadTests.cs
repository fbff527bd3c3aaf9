using System.Diagnostics;
using Xunit;

namespace ImprovedGarrisonsCoopCompat.Tests;

/// <summary>The staged engine started with Improved Garrisons, its coop adapter and this module listed.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsInTheStageWithEveryHook()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "BannerlordCoop.slnx")))
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        var psi = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.Combine(root, "stage", "engine", "bin", "Win64_Shipping_Server"),
            RedirectStandardOutput = true,
        };
        foreach (var arg in (string[])["TaleWorlds.Starter.DotNetCore.dll",
                     "_MODULES_*Native*SandBoxCore*Sandbox*ImprovedGarrisons*CoopModPatch*ImprovedGarrisonsCoopCompat*_MODULES_", "/dedicatedcustomserver", "7210", "EU", "0"])
            psi.ArgumentList.Add(arg);
        using var engine = Process.Start(psi)!;
        var ready = Task.Run(() =>
        {
            string? line;
            while ((line = engine.StandardOutput.ReadLine()) != null && !line.StartsWith("[IGCoopCompat]")) { }
            return line;
        });
        var started = ready.Wait(60_000);
        engine.Kill(true);
        Assert.True(started);
        Assert.Equal("[IGCoopCompat] ready (4 of 4 hooks)", ready.Result);
    }
}
