// Stand-in for the engine's save driver: what writes a save's metadata and game data.
using TaleWorlds.Library;

namespace TaleWorlds.SaveSystem
{
    public interface ISaveDriver
    {
        Task<SaveResult> Save(string saveName, MetaData metaData, byte[] gameData);
    }
}
