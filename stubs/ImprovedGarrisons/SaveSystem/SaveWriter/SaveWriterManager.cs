// Stand-in for Improved Garrisons' (ImprovedGarrisons.dll) save file reader: the towns' settings as a JSON object.
using System.Text.Json;

namespace ImprovedGarrisons.SaveSystem.SaveWriter
{
    public static class SaveWriterManager
    {
        // The settings in the file replace those the behaviour holds.
        public static void LoadSaveFile(string path)
        {
            GarrisonBehavior.Instance.SettlementSettingsData = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }
    }
}
