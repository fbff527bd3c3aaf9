/*
 * Runs the whole launcher as a child dotnet process against a temporary copy of the staged
 * deployment. In that copy, the DedicatedServer.Windows module is replaced by ScriptedServer.
 * ScriptedServer prints a fixed burst of @DS@ control lines and a SERVING marker, then echoes
 * stdin lines until it reads stop (exit 0) or reaches end of input (exit 11). What a test writes
 * to stdin therefore picks the success or failure path. StagedCopy builds and removes the tree,
 * and Finish drains both output streams under a timeout. The last test drives ChildServer
 * in-process instead, to check the events it raises.
 */
using System.Diagnostics;
using BannerlordCoopServer.Tui;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace BannerlordCoopServer.Tests;

/// <summary>
/// Plays the server module's side of the launcher's protocol in the engine stand-in: the real
/// host can't run past its hidden string table.
/// </summary>
public sealed class ScriptedServer : MBSubModuleBase
{
    /// <summary>
    /// Everything is printed during module load. The first line puts a control message after other
    /// text on the same line. The players message carries an address and a cid so that the
    /// launcher's log filtering has something to remove.
    /// </summary>
    protected override void OnSubModuleLoad()
    {
        Console.WriteLine("engine noise @DS@ {\"ev\":\"state\"}");
        Console.WriteLine("@DS@ {\"ev\":\"commands\",\"builtin\":[\"help\",\"stop\"],\"game\":[\"campaign.x\"]}");
        Console.WriteLine("@DS@ {\"ev\":\"players\",\"list\":[{\"id\":1,\"name\":\"Ann\",\"state\":\"playing\",\"addr\":\"10.0.0.1\",\"cid\":\"secret\"}]}");
        Console.WriteLine("[DedicatedServer] SERVING");
        // A background thread lets module load return while stdin is still read. Each line is
        // echoed with a "> " prefix so tests can see what the engine received.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("[DedicatedServer] > " + line);
                if (line == "@sync")
                    Console.WriteLine("@DS@ {\"ev\":\"state\",\"phase\":\"running\",\"save\":\"w1\",\"pw\":true}");
                if (line == "stop")
                    Environment.Exit(0);
            }
            // When input ends without stop, the process exits with 11, which the launcher reports
            // as a save that did not load.
            Environment.Exit(11);
        }) { IsBackground = true }.Start();
    }
}

/// <summary>The staged deployment copied to a temporary folder, its server module scripted.</summary>
internal sealed class StagedCopy : IDisposable
{
    /// <summary>
    /// Each copy gets its own temporary folder, so tests do not share files.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("stage-").FullName;
    public string Data => Path.Combine(Root, "data");

    public StagedCopy()
    {
        // The data folder is left out, so each run begins without an earlier config, acceptance or
        // logs.
        StagedEngine.Copy(StagedEngine.Stage, Root, except: "data");
        var module = Path.Combine(Root, "engine", "Modules", "DedicatedServer.Windows");
        var bin = Path.Combine(module, "bin", "Win64_Shipping_Server");
        Directory.CreateDirectory(bin);
        // This test assembly, which contains ScriptedServer, is copied in as the module's DLL.
        File.Copy(typeof(ScriptedServer).Assembly.Location, Path.Combine(bin, "Scripted.dll"), true);
        // A minimal module manifest points the engine at ScriptedServer inside Scripted.dll.
        File.WriteAllText(Path.Combine(module, "SubModule.xml"),
            "<Module><Id value=\"DedicatedServer.Windows\"/><SubModules><SubModule><DLLName value=\"Scripted.dll\"/>"
            + $"<SubModuleClassType value=\"{typeof(ScriptedServer).FullName}\"/></SubModule></SubModules></Module>");
    }

    public Process Launch(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Root,
        };
        // The launcher DLL comes first, then a data folder inside the copy, then the test's own
        // arguments.
        foreach (var arg in (string[])[Path.Combine(Root, "BannerlordCoopServer.dll"), "--data-dir", Data, .. args])
            psi.ArgumentList.Add(arg);
        return Process.Start(psi)!;
    }

    public void Dispose()
    {
        // An IOException during cleanup is swallowed, so a folder that cannot be removed does not
        // fail the test.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

public class StagedRunTests
{
    private static (string Out, string Err) Finish(Process launcher)
    {
        // Both streams are read concurrently before waiting. Reading them one after another, or
        // only after WaitForExit, can block once a pipe buffer fills.
        var output = launcher.StandardOutput.ReadToEndAsync();
        var error = launcher.StandardError.ReadToEndAsync();
        // Sixty seconds limits how long a hung child can stall the test.
        Assert.True(launcher.WaitForExit(60_000));
        return (output.Result, error.Result);
    }

    [Fact]
    public void APlainRunStreamsTheEngineLogsTheSessionAndExplainsAFailedExit()
    {
        using var stage = new StagedCopy();
        var launcher = stage.Launch("--accept-eula");
        // Closing stdin makes the scripted server reach end of input and exit with 11.
        launcher.StandardInput.Close();
        var (output, error) = Finish(launcher);

        Assert.Equal(11, launcher.ExitCode);
        Assert.Contains("Bannerlord Coop  —  Dedicated Server", output);
        Assert.Contains("[DedicatedServer] SERVING", output);
        Assert.Contains("the server exited unexpectedly (code 11)", error);
        Assert.Contains("The save did not load. Possible fixes:", error);
        // The fresh data folder holds exactly one session log, the one from this run.
        var log = File.ReadAllText(Directory.GetFiles(Path.Combine(stage.Data, "logs"))[0]);
        Assert.Contains("[DedicatedServer] SERVING", log);
        Assert.Contains("\"name\":\"Ann\"", log);
        // The player's cid is filtered out of the log, while the name stays.
        Assert.DoesNotContain("secret", log);
        // The launcher's own explanation of the failed exit is written to the session log as well,
        // prefixed with [launcher].
        Assert.Contains("[launcher] The save did not load", log);
    }

    [Fact]
    public void ADevBuildOfTheCoopModuleIsMirroredOverTheStagedOneBeforeTheEngineStarts()
    {
        using var stage = new StagedCopy();
        // The dev checkout lives inside the copy, and devModuleRoot in server-config.json refers
        // to it.
        var dev = Path.Combine(stage.Root, "dev", "Modules", "Coop");
        var devBin = Path.Combine(dev, "bin", "Win64_Shipping_Client");
        Directory.CreateDirectory(devBin);
        Directory.CreateDirectory(Path.Combine(dev, "ModuleData"));
        File.WriteAllText(Path.Combine(dev, "ModuleData", "items.xml"), "<Items/>");
        // This manifest has a ModuleCategory and a Coop.dll submodule, and both must be missing
        // from the mirrored copy.
        File.WriteAllText(Path.Combine(dev, "SubModule.xml"),
            "<Module><Id value=\"Coop\"/><ModuleCategory value=\"Multiplayer\"/><Xmls><XmlNode><XmlName id=\"Items\" path=\"items\"/></XmlNode></Xmls>"
            + "<SubModules><SubModule><DLLName value=\"Coop.dll\"/></SubModule></SubModules></Module>");
        // Three DLLs with the text "dev" as content. The staged 0Harmony.dll must still keep its
        // own bytes afterwards.
        foreach (var dll in new[] { "Coop.Core.dll", "TaleWorlds.MountAndBlade.View.dll", "0Harmony.dll" })
            File.WriteAllText(Path.Combine(devBin, dll), "dev");
        Directory.CreateDirectory(stage.Data);
        // Backslashes are doubled so that a Windows path is valid inside the JSON string.
        File.WriteAllText(Path.Combine(stage.Data, "server-config.json"), "{ \"devModuleRoot\": \"" + dev.Replace("\\", "\\\\") + "\" }");
        var staged = Path.Combine(stage.Root, "engine", "Modules", "Coop", "bin", "Win64_Shipping_Server");
        // The staged Harmony bytes are read first, to prove later that syncing did not replace
        // them.
        var harmony = File.ReadAllBytes(Path.Combine(staged, "0Harmony.dll"));

        var launcher = stage.Launch("--accept-eula", "--no-tui");
        launcher.StandardInput.Close();
        var (output, _) = Finish(launcher);

        // The sync summary reports three copied files, and the engine still starts afterwards.
        Assert.Contains("synced: 3 copied, ", output);
        Assert.Contains("[DedicatedServer] SERVING", output);
        Assert.Equal("dev", File.ReadAllText(Path.Combine(staged, "Coop.Core.dll")));
        Assert.Equal(harmony, File.ReadAllBytes(Path.Combine(staged, "0Harmony.dll")));
        // No Common.dll is present in the staged bin after syncing.
        Assert.False(File.Exists(Path.Combine(staged, "Common.dll")));
        var xml = File.ReadAllText(Path.Combine(stage.Root, "engine", "Modules", "Coop", "SubModule.xml"));
        Assert.DoesNotContain("ModuleCategory", xml);
        Assert.DoesNotContain("Coop.dll", xml);

        // A checkout without its Coop.Core.dll stops the launch before anything is written.
        File.Delete(Path.Combine(devBin, "Coop.Core.dll"));
        // This second launch reuses the same copy, which now holds the config and the acceptance
        // from the first run.
        launcher = stage.Launch("--accept-eula", "--no-tui");
        launcher.StandardInput.Close();
        (output, _) = Finish(launcher);
        // Exit 7 without SERVING means the launch stopped before the engine started.
        Assert.Equal(7, launcher.ExitCode);
        Assert.DoesNotContain("SERVING", output);
    }

    [Fact]
    public void WithoutAcceptanceNoEngineStarts()
    {
        using var stage = new StagedCopy();
        // There is no --accept-eula here. Stdin is closed, so the prompt reads nothing and the
        // gate refuses with 6.
        var launcher = stage.Launch();
        launcher.StandardInput.Close();
        var (output, _) = Finish(launcher);

        Assert.Equal(6, launcher.ExitCode);
        Assert.Contains("EULA acceptance required", output);
        Assert.DoesNotContain("SERVING", output);
    }

    [Fact]
    public void PipeInputHandsTypedLinesToTheEngine()
    {
        using var stage = new StagedCopy();
        // With --pipe-input, typed lines go to the engine. The scripted server echoes "say hello"
        // and then exits 0 on stop.
        var launcher = stage.Launch("--accept-eula", "--pipe-input");
        launcher.StandardInput.WriteLine("say hello");
        launcher.StandardInput.WriteLine("stop");
        var (output, _) = Finish(launcher);

        Assert.Equal(0, launcher.ExitCode);
        Assert.Contains("[DedicatedServer] > say hello", output);
    }

    [Fact]
    public void TheTuiChildReadsStatePlayersAndCommandsAndStopsOnRequest()
    {
        using var stage = new StagedCopy();
        var opts = Options.Parse(["--data-dir", stage.Data]);
        var plan = LaunchPlan.Resolve(opts, stage.Root, out _);
        // The start info is built with true as the second argument, unlike the false used for
        // plain runs. ChildServer turns the child's @DS@ lines into the events below.
        var child = new ChildServer(plan.BuildStartInfo(opts, true, null), null);
        // Each handler completes its task once, because TrySetResult ignores any later event of
        // the same kind.
        var state = new TaskCompletionSource<string>();
        var players = new TaskCompletionSource<List<PlayerInfo>>();
        var commands = new TaskCompletionSource<(List<string>, List<string>)>();
        var exited = new TaskCompletionSource<int>();
        var lines = new List<string>();
        child.StateChanged += (phase, save, _, pw) => state.TrySetResult(phase + " " + save + " " + pw);
        child.PlayersChanged += list => players.TrySetResult(list);
        child.CommandsAdvertised += (builtin, game) => commands.TrySetResult((builtin, game));
        child.LineReceived += (line, _) => { lock (lines) lines.Add(line); };
        child.Exited += code => exited.TrySetResult(code);

        child.Start();

        // The control message glued behind engine output is not handled; a fresh snapshot is asked.
        Assert.Equal("running w1 True", state.Task.Result);
        Assert.Equal("Ann", Assert.Single(players.Task.Result).Name);
        Assert.Equal(["help", "stop"], commands.Task.Result.Item1);
        Assert.Equal(["campaign.x"], commands.Task.Result.Item2);
        // The scripted server receives stop here and exits 0.
        child.RequestStop();
        Assert.True(exited.Task.Wait(30_000));
        Assert.Equal(0, exited.Task.Result);
        Assert.True(child.StopRequested);
        // Output can still be in flight after the exit. Waiting up to three seconds lets the
        // echoed stop arrive before the list is checked.
        child.WaitForOutput(3000);
        lock (lines)
            Assert.Contains("[DedicatedServer] > stop", lines);
    }
}
