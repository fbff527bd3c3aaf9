/*
 * Holds a vanilla and an expanded map collision box and picks one by flag; only the naval flag
 * yields a module name from the string table, otherwise null.
 */
using App.Localization;
#nullable enable

namespace App {
	/// <summary>
	/// Only one terrain size is kept, and MapExtents.FromData copies it into both axes, so each
	/// preset describes square terrain.
	/// </summary>
	internal readonly record struct MapExtentsData(float BorderMinX, float BorderMinY, float BorderMaxX, float BorderMaxY, float BorderMaxHeight, float TerrainSizeX) {
		internal static readonly MapExtentsData VanillaBounds;
		internal static readonly MapExtentsData ExpandedBounds;
		static MapExtentsData() {
			MapExtentsData.VanillaBounds = new MapExtentsData(62, 30, 790, 640, 620, 848);
			MapExtentsData.ExpandedBounds = new MapExtentsData(13.353f, 6.733f, 992.535f, 937.948f, 756.484f, 1040);
		}
		internal static MapExtentsData SelectPreset(bool expanded) {
			if (!expanded) {
				return MapExtentsData.VanillaBounds;
			}
			return MapExtentsData.ExpandedBounds;
		}
		internal static string? GetModuleName(bool naval) {
			if (!naval) {
				return null;
			}
			return StringTable.Text154();
		}
	}
}
