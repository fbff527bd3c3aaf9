/*
 * Calls host code directly in the test process: it parses the launcher's arguments and loads the
 * config from the folder named by the environment variable. It shares the placeholder string table
 * with HostTests. Because it swaps Console.Out and sets an environment variable, it relies on
 * tests not running in parallel.
 */
using App.Checks;
using DedicatedServer;
using Xunit;

namespace App.Tests;

/// <summary>The host's parts that the tests can run here without ending the process.</summary>
public class InProcessTests
{
    static InProcessTests() => Placeholder.Install();

    [Fact]
    public void TheLaunchArgumentsOfTheHostButtonNameTheManagedSave()
    {
        // Switch names match regardless of case (/COOPSAVE), a leading non-switch argument is
        // accepted, and Friends_Only maps to FriendsOnly.
        Assert.True(ServerLaunchArguments.TryParse(["App.dll", "/COOPSAVE", "w1", "/coopowner", "42", "/cooppassword", "pw", "/coopvisibility", "Friends_Only"],
            out var save, out var owner, out var password, out var visibility));
        Assert.Equal(("w1", 42, "pw", ServerVisibility.FriendsOnly), (save, owner, password, visibility));

        // A non-numeric owner becomes 0, an absent password stays null, and "none" maps to
        // ServerVisibility.None.
        Assert.True(ServerLaunchArguments.TryParse(["/coopsave", "w2", "/coopowner", "me", "/coopvisibility", "none"], out save, out owner, out password, out visibility));
        Assert.Equal(("w2", 0, null, ServerVisibility.None), (save, owner, password, visibility));

        // Without a save named, the launch is not a managed one; a name with no value names nothing.
        Assert.False(ServerLaunchArguments.TryParse(["/cooppassword", "pw", "/coopsave"], out save, out _, out _, out visibility));
        // When parsing fails, save is null and visibility falls back to Public.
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
            // The userDir key is reported on the console, which is why Console.Out is captured.
            Assert.Contains("\"userDir\"", log.ToString());

            File.Delete(Path.Combine(dir, BannerlordUserData.ConfigFileName));
            // With the file gone, loading falls back to no save and the default port.
            DsConfig.Load();
            Assert.Equal((null, ServerConfigData.DefaultPort), (DsConfig.Current.SaveName, DsConfig.Current.Port));

            Environment.SetEnvironmentVariable(DsConfig.UserDirVariable, null);
            // With the variable cleared, the user folder reverts to BannerlordUserData.ServerDir.
            DsConfig.Load();
            Assert.Equal(BannerlordUserData.ServerDir, DsConfig.UserDir);
        }
        finally
        {
            // Restoring Console.Out here keeps later tests from writing into this StringWriter.
            Console.SetOut(console);
            Directory.Delete(dir, true);
        }
    }
}
