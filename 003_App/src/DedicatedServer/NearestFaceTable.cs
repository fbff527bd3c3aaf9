using System.Globalization;
using App;

namespace DedicatedServer;

/// <summary>
/// The naval map's nearest-face table, <c>naval_map_nearest_face.txt</c>: each record
/// <c>x y faceX faceY</c> maps a sample point of the map to the centre of the sea mesh face
/// nearest to it. A position, held inside the terrain, maps to the face of its nearest sample.
/// Blank lines and lines starting with '#' are skipped.
/// </summary>
internal sealed class NearestFaceTable : ICoordinateMapper
{
    private readonly List<(float X, float Y, float FaceX, float FaceY)> samples = new();
    private readonly float terrainX;
    private readonly float terrainY;

    private NearestFaceTable(float terrainX, float terrainY)
    {
        this.terrainX = terrainX;
        this.terrainY = terrainY;
    }

    /// <summary>The first bad record throws, and so does a table without records.</summary>
    internal static NearestFaceTable Load(string path, float terrainX, float terrainY)
    {
        var table = new NearestFaceTable(terrainX, terrainY);
        int lineNumber = 0;
        foreach (string line in File.ReadLines(path))
        {
            lineNumber++;
            string trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed[0] == '#')
                continue;
            string[] fields = trimmed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length != 4 || !TryParse(fields, out float[] values))
                throw new FormatException($"{Path.GetFileName(path)} line {lineNumber}: expected \"x y faceX faceY\"");
            table.samples.Add((values[0], values[1], values[2], values[3]));
        }
        if (table.samples.Count == 0)
            throw new FormatException($"{Path.GetFileName(path)} has no records");
        return table;
    }

    private static bool TryParse(string[] fields, out float[] values)
    {
        values = new float[fields.Length];
        for (int i = 0; i < fields.Length; i++)
        {
            if (!float.TryParse(fields[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                return false;
        }
        return true;
    }

    public (float, float) Map(float x, float y)
    {
        x = Math.Clamp(x, 0f, terrainX);
        y = Math.Clamp(y, 0f, terrainY);
        var nearest = samples[0];
        float best = float.MaxValue;
        foreach (var sample in samples)
        {
            float distance = (sample.X - x) * (sample.X - x) + (sample.Y - y) * (sample.Y - y);
            if (distance < best)
            {
                best = distance;
                nearest = sample;
            }
        }
        return (nearest.FaceX, nearest.FaceY);
    }
}
