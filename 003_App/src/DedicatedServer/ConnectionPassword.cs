namespace DedicatedServer;

/// <summary>
/// The connection password that joining players are asked for: none (null or empty) or up to
/// <see cref="MaxLength"/> characters.
/// </summary>
internal static class ConnectionPassword
{
    internal const int MaxLength = 128;

    internal static bool IsValid(string password) => password == null || password.Length <= MaxLength;
}
