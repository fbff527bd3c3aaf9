using System.Diagnostics;
using Xunit;

namespace Evrilin.Tests;

/// <summary>The staged engine started with the coop module and this module listed.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsInTheStageAndPatchesTheGame()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "BannerlordCoop.slnx")))
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        var data = Directory.CreateTempSubdirectory("evrilin-stage-").FullName;
        var psi = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.Combine(root, "stage", "engine", "bin", "Win64_Shipping_Server"),
            RedirectStandardOutput = true,
        };
        foreach (var arg in (string[])["TaleWorlds.Starter.DotNetCore.dll",
                     "_MODULES_*Native*SandBoxCore*Sandbox*Coop*DedicatedServer.EvrilinTools*_MODULES_", "/dedicatedcustomserver", "7210", "EU", "0"])
            psi.ArgumentList.Add(arg);
        psi.Environment["EVRILIN_SERVER_DATA_DIR"] = data;
        using var engine = Process.Start(psi)!;
        var ready = Task.Run(() =>
        {
            string? line;
            while ((line = engine.StandardOutput.ReadLine()) != null && !line.StartsWith("[LorbeLia]")) { }
            return line;
        });
        var started = ready.Wait(60_000);
        engine.Kill(true);
        Directory.Delete(data, true);
        Assert.True(started);
        Assert.Equal("[LorbeLia] Player kingdom protection: the hooks resolved (ConsiderWar, GetRandomWarDecision, ApplyByKingdomDecision).", ready.Result);
    }
}
