// Stand-in for the engine's outcome of writing a save.
namespace TaleWorlds.Library
{
    public enum SaveResult
    {
        Success,
        FileDriverFailure,
    }
}
