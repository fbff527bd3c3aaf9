// Stand-in for the engine's save system: the definitions of the saved types, made once.
namespace TaleWorlds.SaveSystem
{
    public static class SaveManager
    {
        public static bool IsGlobalDefinitionContextInitialized { get; private set; }

        public static void InitializeGlobalDefinitionContext()
        {
            IsGlobalDefinitionContextInitialized = true;
        }
    }
}
