// Stand-in for the engine's position and rotation of an object in a scene.
namespace TaleWorlds.Library
{
    public struct MatrixFrame
    {
        public Vec3 origin;
    }
}
