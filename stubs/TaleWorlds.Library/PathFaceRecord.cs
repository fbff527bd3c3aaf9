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

        public PathFaceRecord(int faceIndex, int faceGroupIndex) : this(faceIndex)
        {
            FaceGroupIndex = faceGroupIndex;
        }

        public int FaceIndex { get; }

        // The group of faces, such as a kind of ground, that the face is in.
        public int FaceGroupIndex { get; }

        public bool IsValid() => FaceIndex >= 0;
    }
}
