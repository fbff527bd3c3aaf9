// Stand-in for the engine's default runner of parallel loops.
namespace TaleWorlds.Library
{
    public class DefaultParallelDriver : IParallelDriver
    {
    }
}
