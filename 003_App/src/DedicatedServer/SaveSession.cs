using System.Text.Json;
using System.Text.Json.Nodes;

namespace DedicatedServer
{
    /// <summary>
    /// The hosted save in the data folder's Game Saves. Two previous generations of it are kept
    /// beside it as &lt;save&gt;.backup1 and &lt;save&gt;.backup2, each with its paired JSON file
    /// (&lt;save&gt;.json becomes &lt;save&gt;.backup1.json).
    /// </summary>
    internal sealed class SaveSession
    {
        private const string GameSavesFolder = "Game Saves";
        private const string ModOptionsKey = "modOptions";
        private readonly string userDir;
        private readonly string saveBase;

        internal SaveSession(string userDir, string saveName)
        {
            this.userDir = userDir;
            saveBase = Path.Combine(userDir, GameSavesFolder, saveName);
        }

        /// <summary>
        /// World options (campaign difficulty, world aging) live in mod-config.json's modOptions. Those
        /// that an older server-config.json still sets are moved there, unless mod-config.json
        /// already sets them. True when any was moved.
        /// </summary>
        internal bool ApplyWorldOptions()
        {
            var moved = (DsConfig.Current.UnknownKeys ?? new Dictionary<string, JsonElement>())
                .Where(entry => ServerConfigData.RelocatedToModConfig.Contains(entry.Key, StringComparer.OrdinalIgnoreCase))
                .ToList();
            if (moved.Count == 0)
            {
                return false;
            }

            string path = Path.Combine(BannerlordUserData.ResolveModConfigDir(userDir), BannerlordUserData.ModConfigFileName);
            JsonObject root = File.Exists(path)
                ? JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject
                : null;
            root ??= new JsonObject();
            string sectionKey = root.Select(property => property.Key).FirstOrDefault(key => key.Equals(ModOptionsKey, StringComparison.OrdinalIgnoreCase)) ?? ModOptionsKey;
            if (root[sectionKey] is not JsonObject options)
            {
                root[sectionKey] = options = new JsonObject();
            }

            bool applied = false;
            foreach (var (key, value) in moved)
            {
                if (!options.Any(option => option.Key.Equals(key, StringComparison.OrdinalIgnoreCase)))
                {
                    options[key] = JsonNode.Parse(value.GetRawText());
                    applied = true;
                }
            }
            if (applied)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            return applied;
        }

        /// <summary>Keeps the save as it is before a new one is written over it.</summary>
        internal void MarkSave()
        {
            CopyPair(saveBase, ".sav", saveBase, ".pending");
        }

        /// <summary>
        /// A written save makes the kept one the first previous generation; a failed one leaves the
        /// generations as they were.
        /// </summary>
        internal void RecordSaveResult(bool ok)
        {
            if (ok && File.Exists(saveBase + ".pending"))
            {
                CopyPair(saveBase, ".backup1", saveBase, ".backup2");
                CopyPair(saveBase, ".pending", saveBase, ".backup1");
            }
            File.Delete(saveBase + ".pending");
            File.Delete(saveBase + ".pending.json");
        }

        /// <summary>Copies a save file and its paired JSON file, each only when it exists.</summary>
        private static void CopyPair(string fromBase, string fromSuffix, string toBase, string toSuffix)
        {
            string fromJson = (fromSuffix == ".sav" ? fromBase : fromBase + fromSuffix) + ".json";
            if (File.Exists(fromBase + fromSuffix))
            {
                File.Copy(fromBase + fromSuffix, toBase + toSuffix, true);
            }
            if (File.Exists(fromJson))
            {
                File.Copy(fromJson, toBase + toSuffix + ".json", true);
            }
        }
    }
}
