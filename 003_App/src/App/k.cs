using System.Reflection;
using TaleWorlds.Core;

namespace App;

/// <summary>
/// Reads the loading progress that the engine keeps non-public: a game manager's current loading
/// step and a game type's loading state.
/// </summary>
internal static class k
{
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static object A(GameManagerBase gameManager) =>
        typeof(GameManagerBase).GetProperty("CurrentStep", AnyInstance)!.GetValue(gameManager);

    internal static GameTypeLoadingStates A(GameType gameType) =>
        (GameTypeLoadingStates)typeof(GameType).GetProperty("CurrentLoadingState", AnyInstance)!.GetValue(gameType)!;
}
