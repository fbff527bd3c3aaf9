/*
 * Copies the staged engine into a throwaway folder and writes " LOAD" plus a newline to the mode
 * file beside the module's server dll. It then starts the engine twice: with the mode variable set
 * to full it expects full mode, and with the variable unset it expects load mode, read from the
 * file. So the variable wins over the file, and the file's spaces and case are tolerated. The
 * folder is deleted even when an assertion fails.
 */
using Xunit;

namespace CoopSaveRescue.Tests;

/// <summary>The staged engine copied to a temporary folder, started with this module listed.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsWithEveryPatchInTheModeOfTheVariableElseOfTheFileBesideItsDll()
    {
        var stage = Path.Combine(StagedEngine.Stage, "engine");
        var engine = Directory.CreateTempSubdirectory("rescue-").FullName;
        try
        {
            StagedEngine.Copy(stage, engine);
            File.WriteAllText(Path.Combine(engine, "Modules", "DedicatedServer.CoopSaveRescue", "bin", "Win64_Shipping_Server",
                SubModule.ModeFile), " LOAD\n");

            string? Start(string? mode) => StagedEngine.FirstLine("Native*SandBoxCore*Sandbox*DedicatedServer.CoopSaveRescue", "Ready in",
                new Dictionary<string, string?> { [SubModule.ModeVariable] = mode }, engine);
            Assert.Contains("Ready in full mode (14 of 14 checks active", Start("full"));
            Assert.Contains("Ready in load mode (14 of 14 checks active", Start(null));
        }
        finally
        {
            Directory.Delete(engine, true);
        }
    }
}
