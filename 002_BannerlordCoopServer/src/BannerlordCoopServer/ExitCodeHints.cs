/*
 * Maps a dedicated-server exit code to lines for an operator: a problem line, suggested steps,
 * then the shared support line. Get builds a new array on each call and returns an empty one for
 * any unlisted code, so callers can loop over the result with no null check.
 */
namespace BannerlordCoopServer;

/// <summary>Operator hints for the dedicated server's exit codes.
///   1: generic failure.
///  10: War Sails (NavalDLC) set up in a way the server can't run.
///  11: the save did not load.
/// 0xC0000005/0xE0434352: access violation / unhandled .NET exception.
/// Any other code has no hints.</summary>
internal static class ExitCodeHints
{
    /// <summary>
    /// Every non-empty hint list ends with this line.
    /// </summary>
    const string Support = "If the issue persists create a support ticket in the discord";

    /// <summary>
    /// Windows status codes arrive as signed 32-bit exit codes, so they are matched by their
    /// negative values: 0xC0000005 is 3221225477, minus 4294967296 gives -1073741819, and
    /// 0xE0434352 becomes -532462766 the same way.
    /// </summary>
    internal static string[] Get(int code) => code switch
    {
        1 => new[]
        {
            "Generic failure. Possible fixes:",
            "Try running the trusted server as Administrator.",
            "Try temporarily disabling Windows Defender or other antivirus to test for blocking.",
            "Only do this for trusted files, and re-enable protection immediately after testing.",
            Support,
        },
        10 => new[]
        {
            "War Sails (NavalDLC) is set up in a way this server can't run. Possible fixes:",
            "War Sails is switched only by \"warSails\" in \"modOptions\" of mod-config.json; remove NavalDLC from \"modules\" in server-config.json.",
            "A \"modules\" list naming Native is the whole load order and can't take War Sails; leave Native out to list only extra modules.",
            "To run without War Sails, set \"warSails\": false.",
            "To run with it, use a Coop tester build with War Sails; other builds refuse the flag. Release packages carry War Sails, and run-windows.ps1 stages it only on a machine with War Sails installed.",
            Support,
        },
        11 => new[]
        {
            "The save did not load. Possible fixes:",
            "Check the error just above the FATAL line in the log.",
            "Pick another saveName in server-config.json and keep the old save as a backup.",
            Support,
        },
        -1073741819 => new[]  // 0xC0000005
        {
            "Access violation (0xC0000005). Possible fixes:",
            "Check any DLLs named in the logs for missing or blocked files.",
            "On Windows 11, check whether Smart App Control blocked the server or its DLLs.",
            "Pause OneDrive sync if it manages the server or save folder; check read/write permissions.",
            "Try a new saveName in server-config.json, preserving the original save.",
            "If a fresh save works, the old save may be corrupted; ask support about save repair.",
            Support,
        },
        -532462766 => new[]   // 0xE0434352
        {
            "Unhandled .NET exception (0xE0434352). Possible fixes:",
            "Check the exception in the logs and any named DLLs for missing, blocked, or corrupted files.",
            "On Windows 11, check whether Smart App Control blocked the server or its DLLs.",
            Support,
        },
        _ => Array.Empty<string>(),
    };
}
