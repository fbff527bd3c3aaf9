using Xunit;

namespace CoopNaval.Tests;

/// <summary>The staged engine started with the module listed after Coop and NavalDLC.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsWithEveryNavalPatchApplied()
    {
        Assert.Equal("[CoopNaval] 60 naval methods patched",
            StagedEngine.FirstLine("Native*SandBoxCore*Sandbox*Coop*NavalDLC*DedicatedServer.CoopNaval", "[CoopNaval]"));
    }
}
