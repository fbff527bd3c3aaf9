/*
 * Holds one player's name, id, connection flag and status, each set on its own; only the name and
 * id can be read back.
 */
namespace DedicatedServer;

/// <summary>One connected player as the server reports it.</summary>
internal sealed class PlayerSnapshot
{
    /// <summary>
    /// Each field stays at its default, null or false, until its setter runs.
    /// </summary>
    private string playerName;
    private string playerId;
    private bool isConnected;
    private string status;

    internal void SetPlayerName(string value) => playerName = value;

    internal string GetPlayerName() => playerName;

    internal void SetPlayerId(string value) => playerId = value;

    internal string GetPlayerId() => playerId;

    internal void SetIsConnected(bool value) => isConnected = value;

    internal void SetStatus(string value) => status = value;
}
