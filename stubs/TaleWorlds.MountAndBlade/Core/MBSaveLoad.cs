// Stand-in for the engine's save loading and writing: the driver that writes saves, the running
// game's version and the version of the save loaded last.
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;

namespace TaleWorlds.Core
{
    public static class MBSaveLoad
    {
        public static ISaveDriver SaveDriver { get; private set; }

        public static ApplicationVersion CurrentVersion => ApplicationVersion.FromParametersFile();

        public static ApplicationVersion LastLoadedGameVersion { get; set; }

        // A save of another game version is being brought up to this one.
        public static bool IsUpdatingGameVersion => LastLoadedGameVersion.ToString() != CurrentVersion.ToString();

        public static void SetSaveDriver(ISaveDriver saveDriver)
        {
            SaveDriver = saveDriver;
        }

        private static MetaData GetMetaData(CampaignSaveMetaDataArgs args)
        {
            var metaData = new MetaData();
            foreach (var pair in args.Values)
                metaData[pair.Key] = pair.Value;
            return metaData;
        }
    }
}
