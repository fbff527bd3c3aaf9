using Xunit;

namespace ImprovedGarrisonsCoopCompat.Tests;

/// <summary>The staged engine started with Improved Garrisons, its coop adapter and this module listed.</summary>
public class StagedLoadTests
{
    [Fact]
    public void TheModuleLoadsInTheStageWithEveryHook()
    {
        Assert.Equal("[IGCoopCompat] ready (4 of 4 hooks)",
            StagedEngine.FirstLine("Native*SandBoxCore*Sandbox*ImprovedGarrisons*CoopModPatch*ImprovedGarrisonsCoopCompat", "[IGCoopCompat]"));
    }
}
