/*
 * Checks how LaunchPlan.Resolve turns a deployment folder into a launch plan. A fresh data folder
 * is seeded with a config, a settings file and a starter save. An older config gets the shipped
 * modules added once. Host-spawn switches pass through to the engine. Each unusable deployment
 * ends with its own exit code. Every test builds a throwaway Deployment, writes files into it,
 * resolves it, and then inspects both the returned plan and the files left behind.
 */
using Xunit;

namespace BannerlordCoopServer.Tests;

public class LaunchPlanTests
{
    [Fact]
    public void FreshDataFolderIsSeededAndTheDefaultModuleOrderIsLaunched()
    {
        // The using declaration disposes the deployment at the end of the test, even when an
        // assertion throws.
        using var d = new Deployment();
        var plan = d.Resolve(out var code);

        Assert.Equal(0, code);
        // With no save configured, the plan boots from a seeded starter save under the default
        // name saveauto1.
        Assert.True(plan.WillBootstrapSave);
        Assert.Equal("saveauto1", plan.SaveName);
        Assert.Contains("\"traceBandits\": false", d.Read("server-config.json"));
        Assert.Equal("{}", d.Read(LaunchPlan.ServerToolsSettings));
        Assert.True(File.Exists(Path.Combine(d.Data, "Game Saves", "default_new_game.sav")));
        Assert.Equal(LaunchPlan.ShippedModules, plan.ExtraModules);
        // The second argument joins every module id with * between two _MODULES_ markers. The base
        // modules come first and the shipped ones last. Three fixed values follow the
        // dedicated-server switch.
        var args = plan.BuildStartInfo(Options.Parse([]), false, null).ArgumentList;
        Assert.Equal(
            ["TaleWorlds.Starter.DotNetCore.dll",
             "_MODULES_*Native*SandBoxCore*Sandbox*Coop*DedicatedServer.Windows*DedicatedServer.EvrilinTools*DedicatedServer.CoopSaveRescue*_MODULES_",
             "/dedicatedcustomserver", "7210", "EU", "0"],
            args);
    }

    [Fact]
    public void AnOlderConfigGetsTheShippedModulesOnceAndIsMigrated()
    {
        using var d = new Deployment();
        // This models an older config. It has a save name and the operator's own module list, but
        // none of the newer keys such as the trace flags.
        d.Write("server-config.json", "{\n  \"saveName\": \"w1\",\n  \"modules\": [\"Extra\"]\n}\n");
        // The extra module must exist on disk, or resolving would stop with code 8, as the last
        // test shows.
        d.Module("Extra");
        var plan = d.Resolve(out var code);

        Assert.Equal(0, code);
        var config = d.Read("server-config.json");
        // The shipped ids are appended after the operator's own entry, and the operator's order is
        // kept.
        Assert.Contains("[\"Extra\", \"DedicatedServer.EvrilinTools\", \"DedicatedServer.CoopSaveRescue\"]", config);
        Assert.Contains("\"traceTick\": false", config);
        Assert.Equal(["Extra", .. LaunchPlan.ShippedModules], plan.ExtraModules);

        // Once marked, an operator's removal of the ids sticks.
        d.Write("server-config.json", "{ \"saveName\": \"w1\", \"modules\": [] }");
        d.Resolve(out _);
        Assert.DoesNotContain("EvrilinTools", d.Read("server-config.json"));
    }

    [Fact]
    public void HostSpawnPassesItsArgumentsOnAndAlwaysJoinsOnTheFixedPort()
    {
        using var d = new Deployment();
        // Only a port is set here. The test later checks that this file is left byte for byte
        // unchanged, so a host spawn does not rewrite the config.
        d.Write("server-config.json", "{ \"port\": 5000 }");
        Deployment.Save(Path.Combine(d.Data, "Game Saves", "mine.sav"), "Native");
        var opts = Options.Parse(["--data-dir", d.Data, "/coopsave", "mine", "/coopowner", "42",
            "/cooppassword", "pw", "/coopvisibility", "friends_only"]);
        // Resolve is called directly with the parsed options instead of through the helper, so
        // that the host-spawn switches reach the plan.
        var plan = LaunchPlan.Resolve(opts, d.Root, out var code);

        Assert.Equal(0, code);
        // The configured 5000 does not change the join port, which stays 4200.
        Assert.Equal(4200, plan.CoopJoinPort);
        Assert.True(plan.HasPassword);
        var args = plan.BuildStartInfo(opts, false, null).ArgumentList;
        // The six fixed launch arguments come first and are skipped. The coop switches follow in a
        // set order with the password last, not in the order they were given.
        Assert.Equal(["/coopsave", "mine", "/coopowner", "42", "/coopvisibility", "friends_only",
            "/cooppassword", "pw"], args.Skip(6));
        Assert.Equal("{ \"port\": 5000 }", d.Read("server-config.json"));
    }

    [Fact]
    public void EachUnusableDeploymentEndsWithItsOwnExitCode()
    {
        using (var noEngine = new Deployment(engine: false))
        {
            Assert.Null(noEngine.Resolve(out var code));
            Assert.Equal(3, code);
        }

        using (var noSave = new Deployment(blankSave: false))
        {
            Assert.Null(noSave.Resolve(out var code));
            Assert.Equal(4, code);
            // Naming a save that does not exist ends with the same code 4 as having no starter
            // save.
            Assert.Null(noSave.Resolve(out code, "/coopsave", "gone"));
            Assert.Equal(4, code);
        }

        using (var noModule = new Deployment())
        {
            noModule.Write("server-config.json", "{ \"modules\": [\"NotStaged\"] }");
            Assert.Null(noModule.Resolve(out var code));
            Assert.Equal(8, code);
        }

        using (var navalSave = new Deployment())
        {
            // A save whose module list includes NavalDLC is refused with 9, even though the
            // default modules are staged.
            Deployment.Save(Path.Combine(navalSave.Data, "Game Saves", "saveauto1.sav"), "Native;NavalDLC");
            Assert.Null(navalSave.Resolve(out var code));
            Assert.Equal(9, code);
        }

        using (var unstaged = new Deployment())
        {
            // Enabling the warSails option in mod-config.json on a default deployment ends with
            // 10.
            unstaged.Write("mod-config.json", "{ \"modOptions\": { \"warSails\": true } }");
            Assert.Null(unstaged.Resolve(out var code));
            Assert.Equal(10, code);
        }
    }
}
