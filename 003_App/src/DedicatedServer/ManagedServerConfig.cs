namespace DedicatedServer;

/// <summary>
/// A managed server's settings, which the in-game Host button passes as launch arguments in place
/// of server-config.json.
/// </summary>
public static class ManagedServerConfig
{
    public static string SaveName { get; set; }

    /// <summary>The game process that asked for the server; 0 when not given.</summary>
    public static int OwnerProcessId { get; set; }

    public static ServerVisibility Visibility { get; set; }
}
