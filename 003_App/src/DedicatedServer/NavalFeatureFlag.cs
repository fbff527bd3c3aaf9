using App;

namespace DedicatedServer;

/// <summary>
/// Whether the host can run the naval expansion beside the coop build in a module bin folder: it
/// needs the naval DLC's map points, which it installs into every campaign it starts.
/// </summary>
internal sealed class NavalFeatureFlag
{
    /// <summary>
    /// Null when the naval map points are in place beside <paramref name="root"/>
    /// (<c>Modules/&lt;module&gt;/bin/&lt;platform&gt;</c>), else the path where they are missing.
    /// </summary>
    internal string GetUnsupportedReason(string root)
    {
        string points = Path.GetFullPath(Path.Combine(root, "..", "..", "..", "NavalDLC", "SceneObj", "Main_map", NavalMapPointsFile.MapPointsFileName));
        return File.Exists(points) ? null : points;
    }
}
