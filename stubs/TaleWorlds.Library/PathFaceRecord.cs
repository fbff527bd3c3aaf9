// Stand-in for the engine's face of the map's navigation mesh; a negative index is no face.
namespace TaleWorlds.Library
{
    public struct PathFaceRecord
    {
        public static readonly PathFaceRecord NullFaceRecord = new PathFaceRecord(-1);

        public PathFaceRecord(int faceIndex)
        {
            FaceIndex = faceIndex;
        }

        public int FaceIndex { get; }

        public bool IsValid() => FaceIndex >= 0;
    }
}
