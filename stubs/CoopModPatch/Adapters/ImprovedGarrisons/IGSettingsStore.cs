// Stand-in for the coop adapter's (CoopModPatch.dll) copy of the town settings it gave Improved Garrisons.
using ImprovedGarrisons.SaveSystem;

namespace CoopModPatch.Adapters.ImprovedGarrisons
{
    public static class IGSettingsStore
    {
        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

        internal static void Put(string town, string settings)
        {
            Settings[town] = settings;
            GarrisonBehavior.Instance.SettlementSettingsData[town] = settings;
        }

        // Gives Improved Garrisons every town's settings again.
        public static void RestoreAll()
        {
            foreach (var town in Settings)
                GarrisonBehavior.Instance.SettlementSettingsData[town.Key] = town.Value;
        }
    }
}
