using System.Diagnostics;
using Xunit;

namespace CoopSaveRescue.Tests;

/// <summary>The staged engine copied to a temporary folder, started with this module listed.</summary>
public class StagedLoadTests
{
    private static string Start(string engine, string? mode)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.Combine(engine, "bin", "Win64_Shipping_Server"),
            RedirectStandardOutput = true,
        };
        foreach (var arg in (string[])["TaleWorlds.Starter.DotNetCore.dll",
                     "_MODULES_*Native*SandBoxCore*Sandbox*DedicatedServer.CoopSaveRescue*_MODULES_", "/dedicatedcustomserver", "7210", "EU", "0"])
            psi.ArgumentList.Add(arg);
        psi.Environment[SubModule.ModeVariable] = mode;
        using var engineProcess = Process.Start(psi)!;
        var ready = Task.Run(() =>
        {
            string? line;
            while ((line = engineProcess.StandardOutput.ReadLine()) != null && !line.Contains("Ready in")) { }
            return line ?? "";
        });
        var started = ready.Wait(60_000);
        engineProcess.Kill(true);
        Assert.True(started);
        return ready.Result;
    }

    [Fact]
    public void TheModuleLoadsWithEveryPatchInTheModeOfTheVariableElseOfTheFileBesideItsDll()
    {
        var stage = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stage, "BannerlordCoop.slnx")))
            stage = Path.GetDirectoryName(stage.TrimEnd(Path.DirectorySeparatorChar))!;
        stage = Path.Combine(stage, "stage", "engine");
        var engine = Directory.CreateTempSubdirectory("rescue-").FullName;
        try
        {
            foreach (var file in Directory.GetFiles(stage, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(engine, Path.GetRelativePath(stage, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
                File.Copy(file, copy);
            }
            File.WriteAllText(Path.Combine(engine, "Modules", "DedicatedServer.CoopSaveRescue", "bin", "Win64_Shipping_Server",
                SubModule.ModeFile), " LOAD\n");

            Assert.Contains("Ready in full mode (14 of 14 checks active", Start(engine, "full"));
            Assert.Contains("Ready in load mode (14 of 14 checks active", Start(engine, null));
        }
        finally
        {
            Directory.Delete(engine, true);
        }
    }
}
