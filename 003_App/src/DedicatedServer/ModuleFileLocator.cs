using System.Collections.Generic;
using System.IO;

namespace DedicatedServer;

/// <summary>
/// Picks one of several candidate paths for a module data file when more than one
/// module folder may hold it.
/// </summary>
public static class ModuleFileLocator {
	/// <summary>The last candidate path naming an existing file, or null.</summary>
	public static string? LastExisting(IEnumerable<string> candidates) {
		string? winner = null;
		// Every candidate is checked, so the last existing one wins. An empty or all-missing
		// sequence gives null.
		foreach (string candidate in candidates) {
			if (File.Exists(candidate)) {
				winner = candidate;
			}
		}
		return winner;
	}
}
