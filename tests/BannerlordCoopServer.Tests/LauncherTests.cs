/*
 * Exercises the launcher's smaller parts in-process. It covers the entry point's exit codes for
 * help and bad options, and the EULA gate with its three ways to accept and its marker file tied
 * to the terms hash. It also covers the output pump, which copies engine lines to a session log
 * without their cid fields and prunes old logs, and the table of hints for known exit codes.
 */
using System.Diagnostics;
using DedicatedServer;
using Xunit;

namespace BannerlordCoopServer.Tests;

public class LauncherTests
{
    /// <summary>
    /// Main is invoked through reflection on the launcher assembly. This tests real argument
    /// parsing and exit codes without starting a process.
    /// </summary>
    private static int Launch(params string[] args) =>
        (int)typeof(Options).Assembly.EntryPoint!.Invoke(null, [args])!;

    [Fact]
    public void HelpExitsZeroAndAnUnknownOptionExitsTwo()
    {
        Assert.Equal(0, Launch("--help"));
        Assert.Equal(2, Launch("--no-such-option"));
        // A known option with a malformed value also exits 2.
        Assert.Equal(2, Launch("--coop-test-run", "bad token!"));
    }

    [Theory]
    [InlineData(true, null, "", true)]
    [InlineData(false, "TRUE", "", true)]
    [InlineData(false, null, "y\n", true)]
    [InlineData(false, null, "n\n", false)]
    public void TheEulaGateAcceptsByFlagVariableOrPrompt(bool flag, string? env, string typed, bool accepted)
    {
        var dir = Directory.CreateTempSubdirectory("eula-").FullName;
        var log = new StringWriter();

        // The flag and the environment value are the last two arguments, and the typed text feeds
        // the prompt. The terms are printed whichever way acceptance comes.
        Assert.Equal(accepted, ServerEula.EnsureAccepted(dir, log, new StringReader(typed), true, flag, env));

        var marker = Path.Combine(dir, "eula.txt");
        Assert.Equal(accepted, File.Exists(marker));
        Assert.Contains(ServerEula.Terms, log.ToString());
        if (!accepted)
        {
            // A refusal is logged with the exit code 6 that the launcher then uses.
            Assert.Contains("exit 6", log.ToString());
            return;
        }
        // Accepted once, the next start passes without a prompt; changed terms ask again.
        Assert.True(ServerEula.EnsureAccepted(dir, TextWriter.Null, new StringReader(""), false, false, null));
        File.WriteAllText(marker, File.ReadAllText(marker).Replace(ServerEula.Sha256, new string('0', 64)));
        Assert.False(ServerEula.EnsureAccepted(dir, TextWriter.Null, new StringReader(""), false, false, null));
    }

    [Fact]
    public void TheSessionLogMirrorsEveryLineWithoutControllerIds()
    {
        var dir = Directory.CreateTempSubdirectory("log-").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "logs"));
        // Twelve older session logs already exist. After the new one is created, the final
        // assertion expects ten, so 13 files are pruned to 10.
        for (var i = 0; i < 12; i++)
            File.WriteAllText(Path.Combine(dir, "logs", $"coop-server-200001{i:D2}.log"), "");
        var log = LogFile.TryCreate(dir)!;
        // The second JSON line hides an escaped quote inside cid. The third is split by a newline
        // inside the cid value, so half of that value sits on the next line.
        var engine = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
            "plain line\n{\"id\":3,\"cid\":\"ab\\\"c\",\"n\":1}\n{\"id\":4,\"cid\":\"12\n987\",\"n\":2}\n")));
        var echo = new StringWriter();

        // Join waits until the pump thread has drained the stream, before the log is closed and
        // read.
        Program.StartPump(engine, echo, log).Join();
        log.Dispose();

        var written = File.ReadAllText(log.Path);
        Assert.Contains("plain line", written);
        Assert.Contains("{\"id\":3,\"n\":1}", written);
        Assert.Contains("{\"id\":4", written);
        Assert.Contains(",\"n\":2}", written);
        // Neither the key nor the split-off tail of the third cid value reaches the file.
        Assert.DoesNotContain("cid", written);
        Assert.DoesNotContain("987\"", written);
        // The console echo keeps lines unfiltered; only the log file drops cid.
        Assert.Contains("\"cid\":\"ab", echo.ToString());
        Assert.Equal(10, Directory.GetFiles(Path.Combine(dir, "logs"), "coop-server-*.log").Length);
    }

    [Fact]
    public void ExitCodeHintsNameTheKnownCodesOnly()
    {
        Assert.StartsWith("Access violation", ExitCodeHints.Get(unchecked((int)0xC0000005))[0]);
        Assert.StartsWith("The save did not load", ExitCodeHints.Get(11)[0]);
        // A code without a hint returns an empty list.
        Assert.Empty(ExitCodeHints.Get(3));
    }
}
