using System.Diagnostics;
using Xunit;

namespace CoopNaval.Tests;

/// <summary>The staged engine started with the module listed after Coop and NavalDLC.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsWithEveryNavalPatchApplied()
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
                     "_MODULES_*Native*SandBoxCore*Sandbox*Coop*NavalDLC*DedicatedServer.CoopNaval*_MODULES_", "/dedicatedcustomserver", "7210", "EU", "0"])
            psi.ArgumentList.Add(arg);
        using var engine = Process.Start(psi)!;
        var line = Task.Run(() => engine.StandardOutput.ReadLine() ?? "");
        var loaded = line.Wait(60_000);
        engine.Kill(true);
        Assert.True(loaded);
        Assert.Equal("[CoopNaval] 60 naval methods patched", line.Result);
    }
}
