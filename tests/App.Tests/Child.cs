using System.Collections;
using System.Diagnostics;
using System.Reflection;
using App.Localization;
using Common.Commands;
using Common.Messaging;
using Common.Network;
using Coop.Core.Server.Connections;
using Coop.Core.Server.Connections.Messages;
using DedicatedServer;
using DedicatedServer.Windows;
using GameInterface;
using GameInterface.Services.Players;
using GameInterface.Services.Players.Data;
using HarmonyLib;
using LiteNetLib;
using NavalDLC;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace App.Tests;

/// <summary>
/// This assembly run as the engine's process: it loads the server module and calls its hooks as
/// the starter does. "load" runs the module's load hook, which ends at the version lock; "host"
/// runs the host's load behind the lock and ticks it: its first tick starts the coop server (not
/// with --booting, which keeps it in its boot wait), and its campaign loads over the ticks until
/// the host sets it running, behind the lock's second check, which it makes once the campaign has
/// loaded. --players has two players connect, --patches checks what the host's patches changed,
/// and --naval gives the new world a village and checks the naval map installed into it. A host
/// prints "@@ready", then runs the console lines it reads until the line "test.done".
/// </summary>
public static class Child
{
    internal const int Finished = 100;
    private static volatile bool done;

    public static int Main(string[] args)
    {
        Placeholder.Install();
        var module = new DedicatedServerSubModule();
        MBSubModuleBase engine = module;
        TaleWorlds.MountAndBlade.Module.CurrentModule.AddSubModule(module);
        if (args[0] == "load")
        {
            engine.OnSubModuleLoad();
            return Finished;
        }

        // The rest of the module's load hook, after the version check: the resolver, then the host.
        CoopDriver.InstallResolver();
        typeof(CoopServerHost).GetMethod("Bootstrap", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        engine.OnBeforeInitialModuleScreenSetAsRoot();
        if (!args.Contains("--booting"))
        {
            // The boot wait has passed, so the first tick starts the coop server.
            Field("gameLoopStartTicks").SetValue(null, Environment.TickCount64 - 26_000);
            // The lock checks the engine's assemblies again once the campaign has loaded; this run
            // is behind that check too.
            new Harmony("App.Tests").Patch(AccessTools.Method("App.ModuleVerifier:VerifyLoaded"), new HarmonyMethod(typeof(Child), nameof(BehindTheLock)));
            // A start that cannot go on ends the process; a loading one that takes too long too.
            while (!((GameManagerBase.Current as MBGameManager)?.IsLoaded ?? false))
            {
                engine.OnApplicationTick(0.015f);
                // The new world's one village, which the test's naval map drops off at.
                if (args.Contains("--naval") && Settlement.All?.Count == 0)
                    new Settlement("village_a") { Village = new Village() };
            }
        }
        if (args.Contains("--naval"))
            CheckNavalMap();
        var peers = args.Contains("--players") ? ConnectPlayers() : new List<NetPeer>();
        if (args.Contains("--patches"))
            Patches.Check();
        ContainerProvider.TryResolve(out INetwork network);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Report(network, peers);
        if (ContainerProvider.TryResolve(out ICoopCommandRegistry commands))
            ((CoopCommandRegistry)commands).Register(StringTable.CachedString551(), parsed => new CoopCommandResult(true, "ran " + string.Join(",", parsed.Tokens)));
        AddFunction("test.echo", words => string.Join(" ", words));
        AddFunction("test.done", _ => { done = true; return "done"; });

        Console.WriteLine("@@ready");
        var clock = Stopwatch.StartNew();
        while (!done && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            Thread.Sleep(10);
            engine.OnApplicationTick(0.01f);
        }
        // A save or a stop started by the last lines finishes before the process ends.
        while (((bool)Field("saveInFlight").GetValue(null) || (bool)Field("shutdownRequested").GetValue(null)) && clock.Elapsed < TimeSpan.FromSeconds(40))
            Thread.Sleep(10);
        return Finished;
    }

    private static bool BehindTheLock() => false;

    /// <summary>The drop-off and pirate spawns of the test's naval map, and its nearest face.</summary>
    private static void CheckNavalMap()
    {
        var port = Settlement.All.Single().PortPosition.Value;
        Assert.Equal((300f, 400f), (port.X, port.Y));
        var scene = NavalDLCManager.Instance.MapSceneWrapper;
        Assert.Equal([(100f, 200f, 3f), (110f, 210.5f, 4f)], scene.AddScaleTransformation("east").Select(p => (p.Position.X, p.Position.Y, p.Z)));
        Assert.Empty(scene.AddScaleTransformation("west"));
        var projected = scene.ResetScale(new Vec2(480, 470));
        Assert.Equal((501f, 502f), (projected.x, projected.y));
    }

    private static FieldInfo Field(string name) =>
        typeof(CoopServerHost).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>Registers a console function the way modules do: into the engine's table.</summary>
    private static void AddFunction(string name, Func<List<string>, string> run)
    {
        var all = (IDictionary)typeof(CommandLineFunctionality).GetField("AllFunctions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var type = typeof(CommandLineFunctionality).GetNestedType("CommandLineFunction", BindingFlags.NonPublic);
        all[name] = Activator.CreateInstance(type, run);
    }

    /// <summary>
    /// Ann plays the campaign's hero and her client has named her player; Bob has only connected.
    /// </summary>
    private static List<NetPeer> ConnectPlayers()
    {
        // Nothing answers these connections; they stay open until the run ends.
        var client = new NetManager(new EventBasedNetListener()) { DisconnectTimeout = 120_000 };
        client.Start();
        var peers = new List<NetPeer> { client.Connect("127.0.0.1", 9, "coop"), client.Connect("127.0.0.1", 10, "coop") };
        var hero = MBObjectManager.Instance.GetObjectTypeList<Hero>()[0];
        hero.SetName(new TextObject("Ann"), new TextObject("Ann"));
        ContainerProvider.TryResolve(out IConnectionCollection connections);
        ContainerProvider.TryResolve(out IPlayerManager players);
        ((PlayerManager)players).AddPlayer(peers[0], new Player(hero.StringId));
        foreach (var peer in peers)
        {
            ((ConnectionCollection)connections).Add(new ConnectionLogic(peer, new InCampaign()));
            MessageBroker.Instance.Publish(client, new PlayerConnected(peer));
        }
        MessageBroker.Instance.Publish(peers[0], new NetworkClientValidate("ann-id"));
        return peers;
    }

    private static void Report(INetwork network, List<NetPeer> peers)
    {
        foreach (var message in ((ServerNetwork)network)?.Sent ?? [])
            Console.WriteLine("@@sent " + ((GameInterface.Services.GameDebug.Messages.SendInformationMessage)message).Text);
        foreach (var peer in peers)
            Console.WriteLine($"@@peer {peer.Id} {peer.ConnectionState}");
    }

    private sealed class InCampaign : IConnectionState
    {
    }
}

/// <summary>A run of the engine's process (see <see cref="Child"/>) with a data folder of its own.</summary>
internal sealed class HostRun : IDisposable
{
    public readonly string Data = Directory.CreateTempSubdirectory("host-").FullName;
    public int Code;
    public string Out = "";
    public string Err = "";
    /// <summary>Run once the host is ready, before the lines are typed.</summary>
    public Action? Ready;
    private readonly List<string> output = new();

    public string GameSaves => Path.Combine(Data, SaveDirectorySetup.GameSavesFolder);

    public void Write(string relative, string text)
    {
        var path = Path.Combine(Data, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>A save that holds its header only: an Int32 length and the module list as JSON.</summary>
    public void Save(string name, string modules)
    {
        var meta = System.Text.Encoding.UTF8.GetBytes("{\"List\":{\"Modules\":\"" + modules + "\"}}");
        Directory.CreateDirectory(GameSaves);
        using var writer = new BinaryWriter(File.Create(Path.Combine(GameSaves, name + ".sav")));
        writer.Write(meta.Length);
        writer.Write(meta);
    }

    /// <summary>Runs the process to its end, typing the lines once the host is ready.</summary>
    public HostRun Run(string[] args, params string[] lines)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        psi.ArgumentList.Add(typeof(Child).Assembly.Location);
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);
        psi.Environment[DsConfig.UserDirVariable] = Data;
        psi.Environment["COOP_CONFIG_DIR"] = Data;
        using var process = Process.Start(psi)!;
        output.Clear();
        var ready = new ManualResetEventSlim();
        process.OutputDataReceived += (_, e) =>
        {
            lock (output)
                output.Add(e.Data);
            if (e.Data == "@@ready" || e.Data == null)
                ready.Set();
        };
        process.BeginOutputReadLine();
        var error = process.StandardError.ReadToEndAsync();
        try
        {
            if (args[0] == "host" && ready.Wait(60_000))
            {
                Ready?.Invoke();
                foreach (var line in lines)
                    process.StandardInput.WriteLine(line);
                process.StandardInput.WriteLine("test.done");
            }
            process.StandardInput.Close();
        }
        catch (IOException)
        {
            // The host ended before it was ready.
        }
        Assert.True(process.WaitForExit(90_000), "the host did not end");
        process.WaitForExit();
        Code = process.ExitCode;
        lock (output)
            Out = string.Join("\n", output);
        Err = error.Result;
        return this;
    }

    /// <summary>Whether the host has printed the line yet.</summary>
    public bool Printed(string line)
    {
        lock (output)
            return output.Contains(line);
    }

    public void Dispose()
    {
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
