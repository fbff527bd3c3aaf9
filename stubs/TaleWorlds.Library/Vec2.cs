// Stand-in for the engine's 2D vector.
namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float Distance(Vec2 v) => MathF.Sqrt((x - v.x) * (x - v.x) + (y - v.y) * (y - v.y));
    }
}
