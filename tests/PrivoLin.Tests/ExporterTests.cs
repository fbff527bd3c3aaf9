/*
 * Runs the exporter submodule through an autostart: its load hooks and application ticks start a
 * campaign, a few items, troops and a hero are registered, and then module and game ticks
 * alternate until export-done.txt appears. The export root is a fresh temporary folder passed by
 * environment variable in the constructor. Dispose clears the variables, the current game and the
 * quit flag and deletes the folder, so each case starts from a blank process state.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Tableaus;
using TaleWorlds.ObjectSystem;
using Xunit;

// The exporter reads environment variables, and games and quitting are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivoLin.Tests;

public sealed class ExporterTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("export-").FullName;

    public ExporterTests() => Environment.SetEnvironmentVariable("EVRILIN_EXPORT_ROOT", _root);

    public void Dispose()
    {
        // Environment variables are process-wide, so each one a case sets is cleared.
        foreach (var name in new[] { "EVRILIN_EXPORT_ROOT", "EVRILIN_EXPORT_AUTOSTART", "EVRILIN_EXPORT_STAY" })
            Environment.SetEnvironmentVariable(name, null);
        Game.Current = null;
        Utilities.QuitRequested = false;
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Unset STAY expects a quit and no game; "1" expects the game kept.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("1")]
    public void AutostartedCampaignIsExportedAndTheGameQuitsUnlessAskedToStay(string? stay)
    {
        Environment.SetEnvironmentVariable("EVRILIN_EXPORT_AUTOSTART", "1");
        Environment.SetEnvironmentVariable("EVRILIN_EXPORT_STAY", stay);
        MBSubModuleBase exporter = new ExporterSubModule();
        Module.CurrentModule.AddSubModule(exporter);
        exporter.OnSubModuleLoad();
        exporter.OnBeforeInitialModuleScreenSetAsRoot();
        // At most 10 ticks to start the campaign; the loop ends once a game exists.
        for (var i = 0; i < 10 && Game.Current == null; i++)
            exporter.OnApplicationTick(1);
        Assert.IsType<Campaign>(Game.Current?.GameType);

        var objects = MBObjectManager.Instance;
        // Expected: the sword, the bandit looter and the hero rover are exported, while banner
        // items, template troops and the wanderer's own character are not.
        objects.RegisterObject(new ItemObject("sword"));
        objects.RegisterObject(new ItemObject("banner") { IsBannerItem = true });
        objects.RegisterObject(new ItemObject("old"));
        objects.RegisterObject(new CharacterObject("looter") { Occupation = Occupation.Bandit });
        objects.RegisterObject(new CharacterObject("recruit") { Occupation = Occupation.Soldier, IsTemplate = true });
        var rover = objects.RegisterObject(new CharacterObject("rover_character") { Occupation = Occupation.Wanderer });
        objects.RegisterObject(new Hero("rover", rover));
        // A picture already on disk must be kept, not overwritten.
        Directory.CreateDirectory(Path.Combine(_root, "item"));
        File.WriteAllText(Path.Combine(_root, "item", "old.png"), "kept");
        // Each frame the engine ticks the modules, then the game, which loads over these frames.
        for (var i = 0; i < 60 && !File.Exists(Path.Combine(_root, "export-done.txt")); i++)
        {
            exporter.OnApplicationTick(1);
            GameManagerBase.Current?.OnTick(1);
        }

        // Each exported file must decode to the thumbnail cache's picture.
        foreach (var picture in new[] { "item/sword.png", "troop/looter.png", "lord/rover.png" })
            Assert.Equal(ThumbnailCacheManager.Picture, PngTests.Pixels(Path.Combine(_root, picture)));
        Assert.False(File.Exists(Path.Combine(_root, "item", "banner.png")));
        Assert.False(File.Exists(Path.Combine(_root, "troop", "recruit.png")));
        Assert.False(File.Exists(Path.Combine(_root, "troop", "rover_character.png")));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(_root, "item", "old.png")));
        // The last log line sums up the run and must show no failures.
        Assert.EndsWith(" saved, 0 failed", File.ReadAllLines(Path.Combine(_root, "export.log"))[^1]);
        Assert.Equal(stay == null, Utilities.QuitRequested);
        Assert.Equal(stay == null, Game.Current == null);
    }
}
