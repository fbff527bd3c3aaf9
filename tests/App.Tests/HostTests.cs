/*
 * Runs the dedicated host end to end and checks what it leaves behind. Each test builds a HostRun,
 * runs the host with arguments and further console lines, then asserts on the exit code, the
 * standard output lines and files in the run's folders. Expected texts are never written out. They
 * are read back from the StringTable slots that the static constructor fills through
 * Placeholder.Install, so a test checks which slot was printed rather than any wording. Reply and
 * State rebuild the host's launcher replies from those slots. Test parallelization is off for the
 * whole assembly, because tests here and in InProcessTests change process-wide environment
 * variables and Console.Out.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using App.Checks;
using App.Localization;
using DedicatedServer;
using TaleWorlds.ModuleManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests;

/// <summary>
/// The host as the engine runs it, each run in a process of its own (see <see cref="Child"/>).
/// Texts are the host's own, from its string table's placeholder (see <see cref="Placeholder"/>).
/// </summary>
public class HostTests
{
    /// <summary>
    /// A 32-character hex id for managed lines. The second managed command swaps each '0' for 'f'
    /// to get a different id, so each reply can be matched to its own command.
    /// </summary>
    private const string Sid = "0123456789abcdef0123456789abcdef";

    /// <summary>
    /// Runs once before the first test of the class, so every StringTable call in these tests reads
    /// the placeholder texts.
    /// </summary>
    static HostTests() => Placeholder.Install();

    /// <summary>
    /// Reaches a CachedString method by its number through reflection, so a Theory or a range can
    /// name slots as ints. For example, Text(485) invokes CachedString485. A number with no such
    /// public static method ends in a NullReferenceException.
    /// </summary>
    private static string Text(int slot) =>
        (string)typeof(StringTable).GetMethod("CachedString" + slot, BindingFlags.Public | BindingFlags.Static)!.Invoke(null, null)!;

    /// <summary>
    /// Prefixes a JSON payload with the slot-706 text. Output lines are compared whole, so the
    /// prefix must match exactly.
    /// </summary>
    private static string Reply(string json) => StringTable.CachedString706() + json;

    /// <summary>
    /// Splices phase and save between fixed slot texts and closes both the quotes and the object.
    /// State(p, "w1", true) gives Reply(s707 + p + '"' + s708 + "w1" + '"' + s710 + s540 + "}");
    /// with password false, slot 539 replaces 540.
    /// </summary>
    private static string State(string phase, string save, bool password) =>
        Reply(StringTable.CachedString707() + phase + "\"" + StringTable.CachedString708() + save + "\""
            + StringTable.CachedString710() + (password ? StringTable.CachedString540() : StringTable.CachedString539()) + "}");

    /// <summary>
    /// Splits on '\n' alone, so the exact-match assertions below depend on lines carrying no
    /// trailing '\r'.
    /// </summary>
    private static string[] Lines(HostRun run) => run.Out.Split('\n');

    /// <summary>The mod config that turns War Sails on.</summary>
    private static string WarSailsOn => "{\"" + StringTable.GetString805() + "\":{\"" + StringTable.GetString806() + "\":true}}";

    [Fact]
    public void TheStagedStartLoadsTheModuleAndStopsAtTheHiddenStringTable()
    {
        using var host = new HostRun();
        // The module list is '*'-separated, and the config variable points the host's user folder
        // at this run's data folder.
        using var starter = StagedEngine.Start("Native*SandBoxCore*Sandbox*Coop*DedicatedServer.Windows",
            new Dictionary<string, string?> { [DsConfig.UserDirVariable] = host.Data });
        // Reading all output before WaitForExit keeps the child from blocking on a full stdout
        // pipe. The 60-second limit then covers only the exit.
        var output = starter.StandardOutput.ReadToEnd();
        Assert.True(starter.WaitForExit(60_000));

        // The fatal line names the submodule's load method, and the stack reaches StringTable.
        // This shows the module was found and loaded, and stopped only when it read the table.
        Assert.Equal(1, starter.ExitCode);
        Assert.Contains("[Engine] FATAL: DedicatedServer.Windows DedicatedServer.Windows.DedicatedServerSubModule.OnSubModuleLoad threw System.NullReferenceException", output);
        Assert.Contains("at App.Localization.StringTable.", output);
    }

    [Fact]
    public void TheEulaGateRefusesWithoutAcceptanceAndRemembersAnAcceptedOne()
    {
        using var host = new HostRun();
        // The acceptance record's file in the data folder. Its presence is what later runs check.
        var marker = Path.Combine(host.Data, StringTable.CachedString732());

        // With no acceptance given, the host exits with ServerEula.RequiredExitCode, prints the
        // slot-740 text and writes no record.
        host.Run(["load"]);
        Assert.Equal(ServerEula.RequiredExitCode, host.Code);
        Assert.Contains(StringTable.CachedString740(), host.Out);
        Assert.False(File.Exists(marker));

        // Accepted on the command line, the start goes on to the version lock, which ends it.
        host.Run(["load", StringTable.CachedString726()]);
        // 4 is the code the version lock ends this start with. The record now exists even though
        // the start failed after the gate.
        Assert.Equal(4, host.Code);
        Assert.True(File.Exists(marker));
        Assert.Contains("[VersionLock] FATAL", host.Out);

        // A third run without the acceptance argument passes the gate on the record alone. It
        // prints the slot-733 text and reaches the same exit 4.
        host.Run(["load"]);
        Assert.Equal(4, host.Code);
        Assert.Contains(StringTable.CachedString733(), host.Out);
    }

    /// <summary>
    /// Each case sets up one blocking condition and expects its code: 2 for a config that cannot be
    /// parsed, 10 for a War Sails and module mismatch, and 9 for a naval save while War Sails is
    /// off.
    /// </summary>
    [Theory]
    [InlineData("unreadable config", 2)]
    [InlineData("War Sails module listed", 10)]
    [InlineData("War Sails on, module off", 10)]
    [InlineData("War Sails off, module on", 10)]
    [InlineData("War Sails on, map points missing", 10)]
    [InlineData("save made with War Sails", 9)]
    public void AStartThatCannotGoOnExitsWithItsCode(string setup, int code)
    {
        using var host = new HostRun();
        // The default module list, wrapped in _MODULES_ markers, leaves the naval module out.
        var modules = "_MODULES_*Native*Coop*DedicatedServer.Windows*_MODULES_";
        // Slot 154 is set by Placeholder to the naval DLC assembly's name, so the host sees it as
        // that module's id.
        var naval = StringTable.Text154();
        string expected;
        switch (setup)
        {
            case "unreadable config":
                // A lone '{' cannot be parsed as JSON.
                host.Write(BannerlordUserData.ConfigFileName, "{");
                expected = "FATAL: could not read";
                break;
            case "War Sails module listed":
                host.Write(BannerlordUserData.ConfigFileName, "{\"modules\":[\" " + naval + "\"]}");
                expected = StringTable.GetString787();
                break;
            case "War Sails on, module off":
                // WarSailsOn goes into the slot-293 file, not the config file, while the module
                // list still omits the naval module.
                host.Write(StringTable.Text293(), WarSailsOn);
                expected = StringTable.GetString794();
                break;
            case "War Sails off, module on":
                // The naval module is listed between Native and Coop, and no file turns War Sails
                // on.
                modules = "_MODULES_*Native*" + naval + "*Coop*_MODULES_";
                expected = StringTable.GetString790();
                break;
            // Both War Sails and the module are on, but unlike the naval new-world test, no map
            // point files are laid down.
            case "War Sails on, map points missing":
                host.Write(StringTable.Text293(), WarSailsOn);
                modules = "_MODULES_*Native*" + naval + "*Coop*_MODULES_";
                expected = StringTable.GetString795();
                break;
            default:
                // The config names save w1, whose metadata lists the naval module while nothing
                // turns War Sails on.
                host.Write(BannerlordUserData.ConfigFileName, "{\"saveName\":\"w1\"}");
                host.Save("w1", "Native;SandBox;" + naval);
                expected = "was created with NavalDLC, and War Sails is off";
                break;
        }

        host.Run(["host", modules]);

        Assert.Equal(code, host.Code);
        // Output and error are joined, so the check holds whichever stream the message goes to.
        Assert.Contains(expected, host.Out + host.Err);
    }

    [Fact]
    public void TheConsoleRunsEachVerb()
    {
        using var host = new HostRun();
        // w1 lists only Native and SandBox, so no naval check applies to it.
        host.Save("w1", "Native;SandBox");
        // known (slot 551) is expected to answer, and unknown (slot 552) to fail as a name nothing
        // knows.
        var known = StringTable.CachedString551();
        var unknown = StringTable.CachedString552();

        // Each string after the argument array is one console line, given in order. The verbs come
        // by their slots, then a dotted function with a doubled space, two managed lines with
        // different ids, and an unknown verb.
        host.Run(["host", "--players", "/coopsave", "w1", "/cooppassword", "pw"],
            StringTable.CachedString664(),
            StringTable.CachedString669(),
            StringTable.CachedString483(),
            StringTable.CachedString675(),
            StringTable.CachedString670(),
            StringTable.CachedString674() + " Ann",
            StringTable.CachedString676() + " hello",
            "test.echo a  b",
            StringTable.CachedString534() + Sid + " " + known + " x y",
            StringTable.CachedString534() + Sid.Replace('0', 'f') + " " + unknown + " z",
            "nosuchverb");

        Assert.Equal(Child.Finished, host.Code);
        var lines = Lines(host);
        // The launcher's sync: the state of the managed save (password set), the commands, the players.
        Assert.Contains(State(StringTable.CachedString418(), "w1", true), lines);
        // The commands reply starts with slot 711 and the quoted slot-483 name, and also lists
        // test.echo.
        Assert.Contains(lines, l => l.StartsWith(Reply(StringTable.CachedString711() + "\"" + StringTable.CachedString483() + "\"")) && l.Contains("\"test.echo\""));
        // The players reply must hold Ann's name, id and address with port 9, and must not hold
        // the slot-611 text.
        Assert.Contains(lines, l => l.StartsWith(Reply(StringTable.CachedString603())) && l.Contains(StringTable.CachedString605() + "Ann")
            && l.Contains("ann-id") && l.Contains("127.0.0.1" + StringTable.Text098() + "9") && !l.Contains(StringTable.CachedString611()));
        // help, status, players
        Assert.All(Enumerable.Range(680, 8), slot => Assert.Contains(Text(slot), lines));
        Assert.Contains(lines, l => l.StartsWith(StringTable.CachedString452()));
        // The count 2 sits between the slot-117 and slot-597 texts.
        Assert.Contains(StringTable.Text117() + "2" + StringTable.CachedString597(), lines);
        // save: the save is written, and the one before it kept as its first backup.
        Assert.Contains(lines, l => l.StartsWith(StringTable.Text117() + StringTable.CachedString677() + StringTable.CachedString432() + "w1" + StringTable.CachedString423()));
        Assert.Contains("\"Modules\"", File.ReadAllText(Path.Combine(host.GameSaves, "w1.sav")));
        Assert.True(File.Exists(Path.Combine(host.GameSaves, "w1.backup1")));
        // kick, by the hero's name: Ann's connection is closed, Bob's is not.
        Assert.Contains(lines, l => l.StartsWith(StringTable.CachedString694() + "0" + StringTable.Text097() + "Ann"));
        Assert.DoesNotContain("@@peer 0 Outgoing", lines);
        Assert.Contains("@@peer 1 Outgoing", lines);
        // say, to every player
        Assert.Contains(StringTable.CachedString699() + "hello", lines);
        Assert.Contains("@@sent " + StringTable.CachedString698() + "hello", lines);
        // a game function, by its dotted name
        Assert.Contains("a b", lines);
        // @managed: a coop command answers in its frame; a name that nothing knows fails in its frame.
        Assert.Contains(Reply(ManagedLineFormat.BuildManagedLine(Sid, "ran x,y", true)), lines);
        // The unknown name fails under the flipped id. Its message is slots 700 and 172 around the
        // name, with the success flag false.
        Assert.Contains(Reply(ManagedLineFormat.BuildManagedLine(Sid.Replace('0', 'f'), StringTable.CachedString700() + unknown + StringTable.Text172(), false)), lines);
        // An unknown verb prints slots 678 and 679 around it, and the run still reaches
        // Child.Finished.
        Assert.Contains(StringTable.CachedString678() + "nosuchverb" + StringTable.CachedString679(), lines);
    }

    /// <summary>
    /// Slots 485 and 671 through 673 are the aliases tried. The false case starts with --booting,
    /// so nothing should be saved or sent.
    /// </summary>
    [Theory]
    [InlineData(485, true)]
    [InlineData(671, true)]
    [InlineData(672, true)]
    [InlineData(673, true)]
    [InlineData(485, false)]
    public void EachStopAliasSavesARunningCampaignAndEndsTheProcess(int alias, bool running)
    {
        using var host = new HostRun();
        host.Write(BannerlordUserData.ConfigFileName, "{\"saveName\":\"w1\"}");
        host.Save("w1", "Native;SandBox");

        // The alias is the only console line.
        host.Run(running ? ["host"] : ["host", "--booting"], Text(alias));

        Assert.Equal(0, host.Code);
        var lines = Lines(host);
        // In both cases the final state names w1 at the slot-438 phase, with no password.
        Assert.Contains(State(StringTable.CachedString438(), "w1", false), lines);
        var saved = StringTable.Text117() + StringTable.CachedString431() + StringTable.CachedString432() + "w1";
        // A save line and a slot-440 broadcast must appear together with a running campaign and be
        // absent without one.
        Assert.Equal(running, lines.Any(l => l.StartsWith(saved)));
        Assert.Equal(running, lines.Contains("@@sent " + StringTable.CachedString440()));
    }

    [Fact]
    public void TheHeadlessPatchesChangeTheGameAsTheHostNeedsIt()
    {
        using var host = new HostRun();
        host.Write(BannerlordUserData.ConfigFileName, "{\"saveName\":\"w1\"}");
        host.Save("w1", "Native;SandBox");

        host.Run(["host", "--patches"]);

        // Passing host.Err as the message shows the child's error output when the exit code is
        // wrong.
        Assert.True(host.Code == Child.Finished, host.Err);
    }

    [Fact]
    public void AWarSailsNewWorldLoadsOverTheTicksWithTheNavalMapAndServes()
    {
        using var host = new HostRun();
        var naval = StringTable.Text154();
        host.Write(StringTable.Text293(), WarSailsOn);
        host.Write(BannerlordUserData.ConfigFileName, "{\"saveName\":\"w1\"}");
        host.Save("w1", "Native;SandBox;" + naval);
        // The DLC's map, where the host looks for it beside the modules' bins and where the
        // campaign installs it from.
        var checkedAt = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", naval));
        var installedFrom = ModuleHelper.GetModuleFullPath(naval);
        // The same files go to both places so that both lookups find them.
        foreach (var map in new[] { Path.Combine(checkedAt, "SceneObj", "Main_map"), Path.Combine(installedFrom, StringTable.Text191(), StringTable.Text106()) })
        {
            Directory.CreateDirectory(map);
            // Two slot-184 rows (one with a doubled space, one with a fractional number) and a
            // blank line come first, then two slot-185 rows.
            File.WriteAllText(Path.Combine(map, "naval_map_points.txt"),
                $"# spawns\n{StringTable.Text184()} east 100 200 3\n{StringTable.Text184()}  east 110 210.5 4\n\n"
                + $"{StringTable.Text185()} village_a 300 400\n{StringTable.Text185()} nowhere 1 1\n");
            File.WriteAllText(Path.Combine(map, "naval_map_nearest_face.txt"), "100 100 101 102\n500 500 501 502\n");
        }
        // The finally deletes both map folders even if the run throws; otherwise the folder beside
        // the test binaries would carry over into later runs.
        try
        {
            host.Run(["host", "_MODULES_*Native*" + naval + "*Coop*_MODULES_", "--naval"]);
        }
        finally
        {
            Directory.Delete(checkedAt, true);
            Directory.Delete(installedFrom, true);
        }

        Assert.True(host.Code == Child.Finished, host.Err);
        var lines = Lines(host);
        // The campaign was set up at its last loading state, before it was set running.
        Assert.InRange(Array.IndexOf(lines, StringTable.Text084()), 0, Array.IndexOf(lines, StringTable.CachedString417()));
        Assert.Contains(State(StringTable.CachedString418(), "w1", false), lines);
    }

    [Fact]
    public void TheLiveTestPipeTakesAnotherDriverOnceOneHasLeft()
    {
        using var host = new HostRun();
        host.Write(BannerlordUserData.ConfigFileName, "{\"saveName\":\"w1\"}");
        host.Save("w1", "Native;SandBox");
        // Ready connects two drivers in turn to the pipe whose name ends in the /cooptestrun value
        // t1.
        host.Ready = () =>
        {
            foreach (var word in new[] { "first", "second" })
            {
                // A driver that comes while the pipe is still closing for the one before is turned
                // away, and comes again.
                string? logPath = null;
                // The host's first line is the log path. A null line or an IOException means this
                // connection was turned away, so the loop connects again.
                while (logPath == null)
                {
                    using var pipe = new NamedPipeClientStream(".", "BannerlordCoop.LiveTest.t1", PipeDirection.InOut);
                    pipe.Connect(10_000);
                    try { logPath = new StreamReader(pipe, leaveOpen: true).ReadLine(); }
                    catch (IOException) { }
                    if (logPath != null)
                        new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true }.WriteLine("test.echo " + word);
                }
                // The first line must equal the /cooptestlog value.
                Assert.Equal("run.log", logPath);
            }
            // Waits up to 10 seconds for the second echo to be printed before Ready returns.
            SpinWait.SpinUntil(() => host.Printed("second"), 10_000);
        };

        host.Run(["host", "/cooptestrun", "t1", "/cooptestlog", "run.log"]);

        Assert.Equal(Child.Finished, host.Code);
        Assert.Contains("first", Lines(host));
        Assert.Contains("second", Lines(host));
    }
}
