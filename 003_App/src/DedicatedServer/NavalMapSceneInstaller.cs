/*
 * Installs naval map data into a running campaign, but only when ResolverState.WarSailsOn is set
 * and the game is a Campaign. Install reads the points file and the nearest-face table first. It
 * then sets village port positions and finally swaps the DLC manager's scene wrapper for a proxy
 * over a pirate-spawn path graph. Because both files are read before anything changes, a missing
 * or malformed file throws out of Install and leaves villages and the wrapper untouched.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using App;
using App.Checks;
using App.Localization;

namespace DedicatedServer;

/// <summary>
/// Installs the naval DLC's map data into a running campaign: the village drop-off port
/// positions, and the DLC's map scene wrapper backed by the pirate spawn path graph.
///
/// <para>Deliberately inert unless the naval map is active and the game is a campaign.</para>
/// </summary>
public static class NavalMapSceneInstaller {
	private const string NavalModuleId = "NavalDLC";
	private const string ManagerTypeName = "NavalDLC.NavalDLCManager";
	private const string WrapperTypeName = "NavalDLC.INavalMapSceneWrapper";

	public static void Install(Game game) {
		if (!ResolverState.WarSailsOn) {
			return;
		}
		if (game.GameType is not Campaign campaign) {
			return;
		}

		string dlcDir = Path.Combine(ModuleHelper.GetModuleFullPath(MapExtentsData.GetModuleName(true)), StringTable.Text191(), StringTable.Text106());
		var points = NavalMapPointsFile.Load(Path.Combine(dlcDir, "naval_map_points.txt"));
		// The cast throws unless the campaign's wrapper is a MapScene; its terrain width and
		// height go to the nearest-face table loader.
		Vec2 terrainSize = ((MapScene)campaign.MapSceneWrapper).GetTerrainSize();
		var nearestFaces = NearestFaceTable.Load(Path.Combine(dlcDir, "naval_map_nearest_face.txt"), terrainSize.x, terrainSize.y);
		InstallVillageDropoffs(points);
		InstallSceneWrapper(new NavalPathGraph(points.PirateSpawns, nearestFaces));
		Console.WriteLine($"{StringTable.Text193()}{points.PirateSpawns.Count}{StringTable.Text194()}naval_map_nearest_face.txt{StringTable.Text068()}");
	}

	private static void InstallVillageDropoffs(NavalMapPointsFile points) {
		Dictionary<string, Village> villages = DictionaryExtensions.ToDictionaryByKey(Village.All, village => village.Settlement?.StringId);
		int installed = 0, offMesh = 0;
		foreach (var point in points.VillageDropoffs) {
			if (!villages.TryGetValue(point.VillageId, out var village)) {
				Console.WriteLine(StringTable.Text195() + point.VillageId + StringTable.Text196());
				continue;
			}
			var position = new CampaignVec2(new Vec2(point.X, point.Y), false);
			village.Settlement.SetPortPosition(position);
			installed++;
			// Off-mesh positions are still installed, only counted: with 10 matched ids and 2
			// invalid faces, the log reports 10 installed and 2 off the mesh.
			PathFaceRecord face = Campaign.Current.MapSceneWrapper.GetFaceIndex(ref position);
			if (!face.IsValid()) {
				offMesh++;
			}
		}
		Console.WriteLine($"{StringTable.Text197()}{installed}{StringTable.Text097()}{offMesh}{StringTable.Text198()}");
	}

	private static void InstallSceneWrapper(NavalPathGraph graph) {
		// The assembly is matched by the same string-table name used for the module folder and is
		// only looked up, never loaded, so an absent DLC throws here.
		var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.GetName().Name == StringTable.Text154());
		if (assembly is null) {
			throw new InvalidOperationException("NavalDLC assembly is not loaded");
		}
		var dlcType = assembly.GetType("NavalDLC.NavalDLCManager", throwOnError: true)!;
		var wrapperType = assembly.GetType("NavalDLC.INavalMapSceneWrapper", throwOnError: true)!;
		// This reads a static field, hence the null target; a null value means the DLC has not set
		// up its manager yet, and that throws.
		object dlc = dlcType.GetField(StringTable.Text202())!.GetValue(null)
			?? throw new InvalidOperationException("NavalDLCManager.Instance is not initialized");
		dlcType.GetProperty(StringTable.Text204())!
			.SetValue(dlc, NavalMapSceneWrapperProxy.CreateForScene(wrapperType, graph));
	}
}
