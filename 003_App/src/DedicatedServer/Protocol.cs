namespace DedicatedServer;

/// <summary>Fixed names of the host's protocol with the launcher and the engine.</summary>
internal static class Protocol
{
    /// <summary>The prefix of the host's lines, which the launcher also echoes commands with.</summary>
    internal const string LogPrefix = "[DedicatedServer] ";

    internal const string NativeModuleName = "Native";

    /// <summary>The game version assumed when the Native module's SubModule.xml gives none.</summary>
    internal const string FallbackBannerlordVersion = "v1.0.0";
}
