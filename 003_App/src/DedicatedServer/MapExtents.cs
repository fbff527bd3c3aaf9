using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using App;
using App.Localization;

namespace DedicatedServer;

/// <summary>
/// The main-world map's collision box, read from the main map module's <c>extents.json</c>
/// or taken from the captured <see cref="Vanilla"/> values.
///
/// <para>JSON keys match the mod's <c>extents.json</c> 1:1, so that file deserializes into
/// this type with no schema translation.</para>
/// </summary>
public sealed class MapExtents {
	public const string FileName = "extents.json";

	public float BorderMinX { get; private set; }
	public float BorderMinY { get; private set; }
	public float BorderMaxX { get; private set; }
	public float BorderMaxY { get; private set; }
	public float BorderMaxHeight { get; private set; }
	public float TerrainSizeX { get; private set; }
	public float TerrainSizeY { get; private set; }

	/// <summary>
	/// The record has no Y terrain size, so Y repeats X. The vanilla preset gives 848 by 848.
	/// </summary>
	internal static MapExtents FromData(MapExtentsData data) {
		return new MapExtents {
			BorderMinX = data.BorderMinX,
			BorderMinY = data.BorderMinY,
			BorderMaxX = data.BorderMaxX,
			BorderMaxY = data.BorderMaxY,
			BorderMaxHeight = data.BorderMaxHeight,
			TerrainSizeX = data.TerrainSizeX,
			TerrainSizeY = data.TerrainSizeX
		};
	}

	/// <summary>
	/// The vanilla map's collision box, used by <see cref="Resolve"/> when no
	/// <c>extents.json</c> exists.
	/// </summary>
	public static readonly MapExtents Vanilla = new MapExtents {
		BorderMinX = 62,
		BorderMinY = 30,
		BorderMaxX = 790,
		BorderMaxY = 640,
		BorderMaxHeight = 620,
		TerrainSizeX = 848,
		TerrainSizeY = 848
	};

	/// <summary>
	/// Rejects input that is not a JSON object or that lacks any of the four keys. Malformed JSON
	/// throws JsonException from the parser.
	/// </summary>
	public static MapExtents Parse(string json) {
		using var document = JsonDocument.Parse(json);
		var root = document.RootElement;
		if (root.ValueKind != JsonValueKind.Object) {
			throw new InvalidDataException("extents.json must be a JSON object");
		}

		var borderMin = ReadPair(root, "border_min");
		var borderMax = ReadPair(root, "border_max");
		var terrain = ReadPair(root, "terrain_size");
		// Unlike the border corners, the height has no range check, so any finite number is
		// accepted.
		float borderMaxHeight = ReadRequiredNumber(root, "border_max_height");
		// The comparison is strict, so a zero-width or zero-depth box such as min 62 and max 62 is
		// rejected.
		if (borderMax[0] <= borderMin[0] || borderMax[1] <= borderMin[1]) {
			throw new InvalidDataException(StringTable.Text168());
		}
		if (terrain[0] <= 0f || terrain[1] <= 0f) {
			throw new InvalidDataException(StringTable.Text169());
		}

		return new MapExtents {
			BorderMinX = borderMin[0],
			BorderMinY = borderMin[1],
			BorderMaxX = borderMax[0],
			BorderMaxY = borderMax[1],
			BorderMaxHeight = borderMaxHeight,
			TerrainSizeX = terrain[0],
			TerrainSizeY = terrain[1]
		};
	}

	/// <summary>
	/// Reads the last existing <c>extents.json</c> among the main map module folders, or
	/// returns <see cref="Vanilla"/> when there is none. <paramref name="source"/> is the
	/// path actually used, or null when the captured vanilla values were used.
	/// <para>A present file that does not parse is fatal: it must be correct or absent.</para>
	/// </summary>
	public static MapExtents Resolve(IEnumerable<string> mainMapDirs, out string? source) {
		// Priority follows directory order. Only the last existing file is read, and nothing is
		// merged.
		source = ModuleFileLocator.LastExisting(mainMapDirs.Select(dir => Path.Combine(dir, FileName)));
		if (source is null) {
			return Vanilla;
		}

		// This read is outside the try, so I/O errors reach the caller without the path prefix.
		string json = File.ReadAllText(source);
		// Only parse and validation failures are rewrapped with the file path, and the original
		// stays as the inner exception.
		try {
			return Parse(json);
		} catch (Exception e) when (e is JsonException or InvalidDataException
										or InvalidOperationException or FormatException) {
			throw new InvalidDataException(
				StringTable.Text170() + source + StringTable.Text073() + e.Message, e);
		}
	}

	private static float ReadRequiredNumber(JsonElement element, string name) {
		if (!element.TryGetProperty(name, out var property) || property.ValueKind != JsonValueKind.Number) {
			throw new InvalidDataException($"extents.json: missing or non-numeric \"{name}\"");
		}
		return ReadNumber(property, name);
	}

	private static float ReadNumber(JsonElement element, string name) {
		if (element.ValueKind != JsonValueKind.Number) {
			throw new InvalidDataException(StringTable.Text173() + name + StringTable.Text174());
		}
		float value = element.GetSingle();
		// Guards against a number that does not convert to a finite float, such as 1e39.
		if (float.IsNaN(value) || float.IsInfinity(value)) {
			throw new InvalidDataException(StringTable.Text173() + name + StringTable.Text175());
		}
		return value;
	}

	private static float[] ReadPair(JsonElement element, string name) {
		if (!element.TryGetProperty(name, out var property) ||
			property.ValueKind != JsonValueKind.Array ||
			property.GetArrayLength() != 2) {
			throw new InvalidDataException($"extents.json: \"{name}\" must be a [x, y] array");
		}
		return new[] { ReadNumber(property[0], name), ReadNumber(property[1], name) };
	}
}
