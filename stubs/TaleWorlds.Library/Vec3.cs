// Stand-in for the engine's 3D vector.
namespace TaleWorlds.Library
{
    public struct Vec3
    {
        public static readonly Vec3 Zero = new Vec3();

        public float x;
        public float y;
        public float z;
    }
}
