// Stand-in for the engine's reading of save metadata: the game version that a save was written by.
using TaleWorlds.Library;

namespace TaleWorlds.SaveSystem
{
    public static class MetaDataExtensions
    {
        public const string ApplicationVersionKey = "ApplicationVersion";

        public static ApplicationVersion Clone(this MetaData metaData) =>
            metaData.TryGetValue(ApplicationVersionKey, out var text) ? ApplicationVersion.FromString(text) : ApplicationVersion.Empty;
    }
}
