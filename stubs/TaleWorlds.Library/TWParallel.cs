// Stand-in for the engine's parallel loops, run by the driver that the game sets.
namespace TaleWorlds.Library
{
    public static class TWParallel
    {
        public static IParallelDriver Driver { get; private set; }

        public static void InitializeAndSetImplementation(IParallelDriver parallelDriver)
        {
            Driver = parallelDriver;
        }
    }
}
