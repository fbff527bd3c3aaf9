using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.Library;
using static LorbeLia.Text;

namespace LorbeLia
{
    // What the campaign map's face grid is made of, printed as text, so it can be inspected on
    // a server that renders nothing. The result is written to a text file, not a screenshot.
    //
    // Each cell is the face group found at that point of the map, so the groups can be read off
    // row by row.
    internal static class TerrainCommands
    {
        // "terrain [width] [row] [rows]"
        public static string Terrain(List<string> args)
        {
            if (Campaign.Current == null) return NoCampaign;
            IMapScene scene = Campaign.Current.MapSceneWrapper;
            if (scene == null) return "EVRILIN_ERROR the map scene is not loaded.";

            // Width is 16 to 2000 columns. A missing or out-of-range value gives 600.
            int width = TryInt(args, 0, 16, 2000, out int given) ? given : 600;

            scene.GetMapBorders(out Vec2 min, out Vec2 max, out float radius);
            // Written negated, so a NaN border also falls back to the terrain size.
            if (!(max.x > min.x && max.y > min.y))
            {
                Vec2 size = scene.GetTerrainSize();
                min = new Vec2(0f, 0f);
                max = size;
            }
            if (!(max.x > min.x && max.y > min.y)) return "EVRILIN_ERROR the map has no size.";

            // For example, 600 columns over a map 1200 wide and 900 tall give a step of 2 and 450
            // rows.
            float step = (max.x - min.x) / width;
            // Square cells: the row count follows from the column width.
            int height = Math.Max(1, (int)Math.Round((max.y - min.y) / step));

            int first = TryInt(args, 1, 0, height - 1, out int first0) ? first0 : 0;
            int count = TryInt(args, 2, 1, height, out int count0) ? count0 : height;
            // Keeps the range inside the map: with 450 rows, first 400 and count 100, only 50 rows
            // are probed.
            count = Math.Min(count, height - first);

            var sw = Stopwatch.StartNew();
            // Index 0 is reserved for the header, which can only be written once the last row has
            // been costed.
            var lines = new List<string>(count + 1) { "" };
            var row = new StringBuilder(width * 2);

            // Probed top to bottom, which is screen order, so the file reads the way the map
            // does. Run-length, because open ground is one face group over long stretches.
            for (int r = first; r < first + count; r++)
            {
                row.Clear();
                // Cell centres, counted down from the top: row 0 lies half a step below max.y.
                float y = max.y - (r + 0.5f) * step;

                // Starts as an empty run, so the first Flush writes nothing.
                char run = '\0';
                int length = 0;
                for (int c = 0; c < width; c++)
                {
                    char cell = Cell(scene, new Vec2(min.x + (c + 0.5f) * step, y));
                    if (cell == run) { length++; continue; }
                    Flush(row, run, length);
                    run = cell;
                    length = 1;
                }
                Flush(row, run, length);

                lines.Add(Line("TROW", I(r), row.ToString()));
            }

            // Elapsed time covers the probing of every row, so the header is filled in last.
            lines[0] = Line("TERRAIN",
                F(min.x), F(min.y), F(max.x), F(max.y), I(width), I(height), I(first), I(count), I((int)sw.ElapsedMilliseconds));
            return ToFile("terrain", lines);
        }

        // Face groups 0-25 are a-z. No face, or a group outside that range, is '.'.
        private static char Cell(IMapScene scene, Vec2 at)
        {
            CampaignVec2 probe = new CampaignVec2(at, true);
            PathFaceRecord face = scene.GetFaceIndex(ref probe);
            if (!face.IsValid())
            {
                // Probed again with the other flag when the first probe finds no face.
                probe = new CampaignVec2(at, false);
                face = scene.GetFaceIndex(ref probe);
            }
            if (!face.IsValid()) return '.';
            int group = face.FaceGroupIndex;
            if (group < 0 || group > 25) return '.';
            return (char)('a' + group);
        }

        private static void Flush(StringBuilder row, char cell, int run)
        {
            if (run == 0) return;
            row.Append(cell);
            // The count is written only for runs longer than one: a,a,a,b gives "a3b". Cells are
            // letters or '.', so the digits never mix with them.
            if (run > 1) row.Append(I(run));
        }
    }
}
