namespace DedicatedServer;

/// <summary>A requested save that never began loading ends the process with its own exit code.</summary>
internal static class SaveLoadFailure
{
    internal const int ExitCode = 11;

    /// <summary>
    /// A false started prints the message and then calls exit with 11.
    /// </summary>
    internal static void ExitIfNotStarted(bool started, string? saveName, Action<string> printError, Action<int> exit)
    {
        if (started)
            return;
        printError($"[DedicatedServer] FATAL: save '{saveName}' did not start loading (a damaged file or a Coop error, see the error above). Pick another save or check the error.");
        exit(ExitCode);
    }
}
