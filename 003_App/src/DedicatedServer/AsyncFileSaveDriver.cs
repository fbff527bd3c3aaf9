using System.Text;
using System.Text.Json;
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;

namespace DedicatedServer
{
    /// <summary>
    /// Writes saves to the engine's "Game Saves" folder off the game thread. A save file is an Int32
    /// length, that many bytes of UTF-8 JSON <c>{"List":{metadata}}</c>, then the game data. It is
    /// written beside the old file and moved over it, so a failed write leaves the old save whole.
    /// </summary>
    internal sealed class AsyncFileSaveDriver : ISaveDriver
    {
        public async Task<SaveResult> Save(string saveName, MetaData metaData, byte[] gameData)
        {
            string path = TaleWorlds.Library.Common.PlatformFileHelper.GetFileFullPath(
                new PlatformFilePath(new PlatformDirectoryPath(PlatformFileType.User, SaveDirectorySetup.GameSavesFolder), saveName + ".sav"));
            string temp = path + ".tmp";
            try
            {
                byte[] header = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Dictionary<string, MetaData> { ["List"] = metaData }));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await using (FileStream stream = new(temp, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await stream.WriteAsync(BitConverter.GetBytes(header.Length));
                    await stream.WriteAsync(header);
                    await stream.WriteAsync(gameData);
                }
                File.Move(temp, path, true);
                return SaveResult.Success;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine($"{Protocol.LogPrefix}could not write {path}: {e.Message}");
                File.Delete(temp);
                return SaveResult.FileDriverFailure;
            }
        }
    }
}
