using TaleWorlds.Library;

namespace DedicatedServer
{
    /// <summary>
    /// The engine keeps its saves in "Game Saves" under its user folder. On the host that folder is
    /// the data folder, so the engine's file helper finds user files there.
    /// </summary>
    internal static class SaveDirectorySetup
    {
        internal const string GameSavesFolder = "Game Saves";

        internal static void Apply()
        {
            Directory.CreateDirectory(Path.Combine(DsConfig.UserDir, GameSavesFolder));
            TaleWorlds.Library.Common.PlatformFileHelper = new DataFolderFileHelper(DsConfig.UserDir, TaleWorlds.Library.Common.PlatformFileHelper);
        }

        /// <summary>User files in the data folder; any other file where the engine's helper puts it.</summary>
        private sealed class DataFolderFileHelper : IPlatformFileHelper
        {
            private readonly string userDir;
            private readonly IPlatformFileHelper engine;

            internal DataFolderFileHelper(string userDir, IPlatformFileHelper engine)
            {
                this.userDir = userDir;
                this.engine = engine;
            }

            public string GetFileFullPath(PlatformFilePath filePath) =>
                filePath.FolderPath.Type == PlatformFileType.User
                    ? Path.Combine(userDir, filePath.FolderPath.Path ?? string.Empty, filePath.FileName ?? string.Empty)
                    : engine.GetFileFullPath(filePath);
        }
    }
}
