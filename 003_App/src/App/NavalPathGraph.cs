/*
 * Groups pirate spawn points by name into lists of campaign positions with heights, in input
 * order, and projects 2D positions through the injected coordinate mapper.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;

namespace App;

internal sealed class NavalPathGraph
{
    private readonly ICoordinateMapper _mapper;
    private readonly Dictionary<string, List<(CampaignVec2 Position, float Z)>> _pointsByName = new();

    internal NavalPathGraph(IEnumerable<PirateSpawnPoint> spawnPoints, ICoordinateMapper mapper)
    {
        _mapper = mapper;
        foreach (PirateSpawnPoint spawnPoint in spawnPoints)
        {
            // Repeated names append to one shared list instead of replacing it, so a name may hold
            // several points.
            if (!_pointsByName.TryGetValue(spawnPoint.Name, out List<(CampaignVec2 Position, float Z)>? points))
            {
                points = new List<(CampaignVec2 Position, float Z)>();
                _pointsByName[spawnPoint.Name] = points;
            }

            points.Add((new CampaignVec2(new Vec2(spawnPoint.X, spawnPoint.Y), false), spawnPoint.Z));
        }
    }

    public List<(CampaignVec2 Position, float Z)> GetPathPoints(string name)
    {
        if (!_pointsByName.TryGetValue(name, out List<(CampaignVec2 Position, float Z)>? points))
        {
            // Unknown names get a new empty list; known names return the stored list itself, so
            // callers that modify it change the graph.
            return new List<(CampaignVec2 Position, float Z)>();
        }

        return points;
    }

    public Vec2 ProjectToMap(Vec2 position)
    {
        (float x, float y) = _mapper.Map(position.x, position.y);
        return new Vec2(x, y);
    }

    public void ApplyTolerance(float tolerance)
    {
    }
}
