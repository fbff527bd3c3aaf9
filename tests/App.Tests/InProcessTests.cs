using App.Checks;
using App.Localization;
using DedicatedServer;
using DedicatedServer.Windows;
using NavalDLC;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace App.Tests;

/// <summary>The host's parts that the tests can run here without ending the process.</summary>
public class InProcessTests
{
    static InProcessTests() => Placeholder.Install();

    [Fact]
    public void TheLaunchArgumentsOfTheHostButtonNameTheManagedSave()
    {
        Assert.True(ServerLaunchArguments.TryParse(["App.dll", "/COOPSAVE", "w1", "/coopowner", "42", "/cooppassword", "pw", "/coopvisibility", "Friends_Only"],
            out var save, out var owner, out var password, out var visibility));
        Assert.Equal(("w1", 42, "pw", ServerVisibility.FriendsOnly), (save, owner, password, visibility));

        Assert.True(ServerLaunchArguments.TryParse(["/coopsave", "w2", "/coopowner", "me", "/coopvisibility", "none"], out save, out owner, out password, out visibility));
        Assert.Equal(("w2", 0, null, ServerVisibility.None), (save, owner, password, visibility));

        // Without a save named, the launch is not a managed one; a name with no value names nothing.
        Assert.False(ServerLaunchArguments.TryParse(["/cooppassword", "pw", "/coopsave"], out save, out _, out _, out visibility));
        Assert.Equal((null, ServerVisibility.Public), (save, visibility));
    }

    [Fact]
    public void TheConfigIsReadFromTheDataFolderThatTheLauncherPasses()
    {
        var dir = Directory.CreateTempSubdirectory("config-").FullName;
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            Environment.SetEnvironmentVariable(DsConfig.UserDirVariable, dir);
            File.WriteAllText(Path.Combine(dir, BannerlordUserData.ConfigFileName),
                "{\n  // a comment\n  \"saveName\": \"w1\", \"port\": \"4300\", \"password\": \"\", \"userDir\": \"x\",\n}");
            DsConfig.Load();
            Assert.Equal(dir, DsConfig.UserDir);
            Assert.Equal(("w1", 4300, null, 5), (DsConfig.Current.SaveName, DsConfig.Current.Port, DsConfig.Current.Password, DsConfig.Current.AutosaveMinutes));
            Assert.Contains("\"userDir\"", log.ToString());

            File.Delete(Path.Combine(dir, BannerlordUserData.ConfigFileName));
            DsConfig.Load();
            Assert.Equal((null, ServerConfigData.DefaultPort), (DsConfig.Current.SaveName, DsConfig.Current.Port));

            Environment.SetEnvironmentVariable(DsConfig.UserDirVariable, null);
            DsConfig.Load();
            Assert.Equal(BannerlordUserData.ServerDir, DsConfig.UserDir);
        }
        finally
        {
            Console.SetOut(console);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void TheNavalMapIsInstalledIntoALoadedCampaign()
    {
        var module = ModuleHelper.GetModuleFullPath(StringTable.Text154());
        var map = Path.Combine(module, StringTable.Text191(), StringTable.Text106());
        Directory.CreateDirectory(map);
        File.WriteAllText(Path.Combine(map, "naval_map_points.txt"),
            $"# spawns\n{StringTable.Text184()} east 100 200 3\n{StringTable.Text184()}  east 110 210.5 4\n\n"
            + $"{StringTable.Text185()} village_a 300 400\n{StringTable.Text185()} nowhere 1 1\n");
        File.WriteAllText(Path.Combine(map, "naval_map_nearest_face.txt"), "100 100 101 102\n500 500 501 502\n");
        try
        {
            MBGameManager.StartNewGame(new SandBoxGameManager(() => new Campaign(CampaignGameMode.Campaign, null)));
            var campaign = Campaign.Current;
            campaign.MapSceneCreator = new App.ConsoleMapSceneCreator();
            campaign.MapSceneWrapper = campaign.MapSceneCreator.CreateMapScene();
            var village = new Settlement("village_a") { Village = new Village() };
            ResolverState.SetWarSailsOn(true);

            new DedicatedServerSubModule().OnAfterGameLoaded(Game.Current);

            Assert.Equal((300f, 400f), (village.PortPosition.Value.X, village.PortPosition.Value.Y));
            var scene = NavalDLCManager.Instance.MapSceneWrapper;
            Assert.Equal([(100f, 200f, 3f), (110f, 210.5f, 4f)], scene.AddScaleTransformation("east").Select(p => (p.Position.X, p.Position.Y, p.Z)));
            Assert.Empty(scene.AddScaleTransformation("west"));
            var projected = scene.ResetScale(new Vec2(480, 470));
            Assert.Equal((501f, 502f), (projected.x, projected.y));
        }
        finally
        {
            ResolverState.SetWarSailsOn(false);
            Directory.Delete(module, true);
        }
    }
}
