/*
 * Starts the staged engine with the coop module and this one, pointing the server data directory
 * at a fresh temporary folder. It checks that the first sync line names the module's own folder
 * inside the stage.
 */
using Xunit;

namespace Evrilin.Tests;

/// <summary>The staged engine started with the coop module and this module listed.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsInTheStageBesideCoopAndStartsTheSettingsSync()
    {
        var data = Directory.CreateTempSubdirectory("evrilin-stage-").FullName;
        var line = StagedEngine.FirstLine("Native*SandBoxCore*Sandbox*Coop*DedicatedServer.EvrilinTools", "[LorbeLia] ServerSync",
            new Dictionary<string, string?> { ["EVRILIN_SERVER_DATA_DIR"] = data });
        Directory.Delete(data, true);
        Assert.Equal("[LorbeLia] ServerSync started for " + Path.Combine(StagedEngine.Stage, "engine", "Modules", "DedicatedServer.EvrilinTools") + ".", line);
    }
}
