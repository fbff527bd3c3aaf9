using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using App.Localization;

namespace App;

/// <summary>
/// One <c>pirate_spawn</c> record of the naval map points file: spawn name and position.
/// </summary>
internal readonly record struct PirateSpawnPoint(string Name, float X, float Y, float Z);

/// <summary>
/// One <c>village_dropoff</c> record of the naval map points file: village id and XY in
/// game-map space.
/// </summary>
internal readonly record struct VillageDropoff(string VillageId, float X, float Y);

/// <summary>
/// Naval DLC map points read from <c>naval_map_points.txt</c>: pirate spawns and village
/// drop-offs, one whitespace-separated record per line. Blank lines and lines starting
/// with '#' are skipped.
/// </summary>
internal sealed class NavalMapPointsFile {
	public const string MapPointsFileName = "naval_map_points.txt";
	private const string PirateSpawnRecord = "pirate_spawn";
	private const string VillageDropoffRecord = "village_dropoff";

	public List<PirateSpawnPoint> PirateSpawns => pirateSpawns;
	public List<VillageDropoff> VillageDropoffs => villageDropoffs;

	public static NavalMapPointsFile Load(string path) {
		using var reader = new StreamReader(path);
		return NavalMapPointsFile.ReadFrom(reader);
	}

	/// <summary>
	/// The first bad record throws, so a partly read file is never returned.
	/// </summary>
	public static NavalMapPointsFile ReadFrom(TextReader reader) {
		var file = new NavalMapPointsFile();
		int lineNumber = 0;
		while (reader.ReadLine() is { } line) {
			// Counted before the skip checks, so reported numbers match the file's own lines,
			// comments and blanks included.
			lineNumber++;
			string trimmed = line.Trim();
			if (trimmed.Length == 0 || trimmed[0] == '#') {
				continue;
			}
			// A null separator splits on any whitespace and RemoveEmptyEntries merges runs. Since
			// trimmed is non-empty, fields[0] always exists.
			file.ParseRecord(trimmed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries), lineNumber);
		}
		return file;
	}

	/// <summary>
	/// A spawn line needs exactly five fields (kind, name, X, Y, Z) and a drop-off line four. Any
	/// other kind or count throws.
	/// </summary>
	private void ParseRecord(string[] fields, int lineNumber) {
		string text = fields[0];
		if (text == StringTable.Text184()) {
			if (fields.Length == 5) {
				this.PirateSpawns.Add(new PirateSpawnPoint(fields[1], ParseDecimal(fields[2], lineNumber), ParseDecimal(fields[3], lineNumber), ParseDecimal(fields[4], lineNumber)));
				return;
			}
		}
		else if (text == StringTable.Text185() && fields.Length == 4) {
			this.VillageDropoffs.Add(new VillageDropoff(fields[1], ParseDecimal(fields[2], lineNumber), ParseDecimal(fields[3], lineNumber)));
			return;
		}

		throw new FormatException($"naval_map_points.txt line {lineNumber}: unrecognized record \"{string.Join(StringTable.Text076(), fields)}\"");
	}

	private static float ParseDecimal(string text, int lineNumber) {
		// Invariant culture keeps '.' as the decimal point whatever the server locale, and
		// exponents such as 1e3 are accepted.
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) {
			return value;
		}
		throw new FormatException($"naval_map_points.txt line {lineNumber}: \"{text}\" is not a decimal");
	}

	public NavalMapPointsFile() {
	}

	private readonly List<PirateSpawnPoint> pirateSpawns = new List<PirateSpawnPoint>();
	private readonly List<VillageDropoff> villageDropoffs = new List<VillageDropoff>();
}
