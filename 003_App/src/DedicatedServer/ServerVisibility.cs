namespace DedicatedServer;

/// <summary>Who finds a managed server: everyone, the owner's friends, or nobody (direct connect only).</summary>
public enum ServerVisibility
{
    Public,
    FriendsOnly,
    None,
}
