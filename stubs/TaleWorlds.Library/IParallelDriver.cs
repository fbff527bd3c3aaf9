// Stand-in for the engine's runner of parallel loops.
namespace TaleWorlds.Library
{
    public interface IParallelDriver
    {
    }
}
