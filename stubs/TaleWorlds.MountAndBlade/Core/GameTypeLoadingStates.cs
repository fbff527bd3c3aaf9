// Stand-in for the engine's loading states of a game type.
namespace TaleWorlds.Core
{
    public enum GameTypeLoadingStates
    {
        None,
        PostInitializeFourthState,
    }
}
