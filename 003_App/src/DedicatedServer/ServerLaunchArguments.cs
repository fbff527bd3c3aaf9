namespace DedicatedServer;

/// <summary>
/// The managed server's launch arguments: <c>/coopsave name</c>, with <c>/coopowner pid</c>,
/// <c>/cooppassword pw</c> and <c>/coopvisibility public|friends_only|none</c>. Names match in any
/// case; each takes the argument after it.
/// </summary>
public static class ServerLaunchArguments
{
    /// <summary>
    /// True when the arguments name a save. An owner that is not a number gives 0, and a visibility
    /// that is absent or unknown gives <see cref="ServerVisibility.Public"/>.
    /// </summary>
    public static bool TryParse(string[] args, out string saveName, out int ownerProcessId, out string password, out ServerVisibility visibility)
    {
        saveName = null;
        ownerProcessId = 0;
        password = null;
        visibility = ServerVisibility.Public;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            string value = args[i + 1];
            switch (args[i].ToLowerInvariant())
            {
                case "/coopsave":
                    saveName = value;
                    break;
                case "/coopowner":
                    int.TryParse(value, out ownerProcessId);
                    break;
                case "/cooppassword":
                    password = value;
                    break;
                case "/coopvisibility":
                    visibility = value.ToLowerInvariant() switch
                    {
                        "friends_only" => ServerVisibility.FriendsOnly,
                        "none" => ServerVisibility.None,
                        _ => ServerVisibility.Public,
                    };
                    break;
                default:
                    continue;
            }
            i++;
        }
        return saveName != null;
    }
}
