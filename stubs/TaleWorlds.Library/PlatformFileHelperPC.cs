// Stand-in for the engine's platform file helpers: files under the user's Documents folder.
[assembly: TaleWorlds.Library.VirtualFile("Version.xml", "<Version><Singleplayer Value=\"v1.0.0\"/></Version>")]

namespace TaleWorlds.Library
{
    public enum PlatformFileType
    {
        User,
        Application,
        Temporary,
    }

    public readonly struct PlatformDirectoryPath
    {
        public readonly PlatformFileType Type;
        public readonly string Path;

        public PlatformDirectoryPath(PlatformFileType type, string path)
        {
            Type = type;
            Path = path;
        }
    }

    public readonly struct PlatformFilePath
    {
        public readonly PlatformDirectoryPath FolderPath;
        public readonly string FileName;

        public PlatformFilePath(PlatformDirectoryPath folderPath, string fileName)
        {
            FolderPath = folderPath;
            FileName = fileName;
        }
    }

    public interface IPlatformFileHelper
    {
        string GetFileFullPath(PlatformFilePath filePath);
    }

    public class PlatformFileHelperPC : IPlatformFileHelper
    {
        private readonly string _applicationName;

        public PlatformFileHelperPC(string applicationName)
        {
            _applicationName = applicationName;
        }

        public string GetFileFullPath(PlatformFilePath filePath)
        {
            var root = filePath.FolderPath.Type switch
            {
                PlatformFileType.User => Path.Combine(Documents(), _applicationName),
                PlatformFileType.Temporary => Path.Combine(Path.GetTempPath(), _applicationName),
                _ => AppContext.BaseDirectory,
            };
            return Path.Combine(root, filePath.FolderPath.Path ?? "", filePath.FileName ?? "");
        }

        private static string Documents()
        {
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return string.IsNullOrEmpty(documents) ? Environment.GetEnvironmentVariable("HOME") ?? "" : documents;
        }
    }

    /// <summary>A file the assembly carries in its metadata, such as the game's Version.xml.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class VirtualFileAttribute : Attribute
    {
        public VirtualFileAttribute(string name, string content)
        {
            Name = name;
            Content = content;
        }

        public string Name { get; }
        public string Content { get; }
    }
}
