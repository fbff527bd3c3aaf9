// Stand-in for the engine's game version, written "v1.2.3"; the running game's version is the
// Singleplayer value of the Version.xml that this assembly carries.
using System.Reflection;
using System.Xml.Linq;

namespace TaleWorlds.Library
{
    public readonly struct ApplicationVersion
    {
        public static readonly ApplicationVersion Empty = default;

        public ApplicationVersion(int major, int minor, int revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Revision { get; }

        // A leading letter is optional; a missing part is 0, and a part that is not a number throws.
        public static ApplicationVersion FromString(string text, int defaultChangeSet = 0)
        {
            var parts = new string(text.Trim().SkipWhile(char.IsLetter).ToArray()).Split('.');
            int Part(int i) => i < parts.Length ? int.Parse(parts[i]) : 0;
            return new ApplicationVersion(Part(0), Part(1), Part(2));
        }

        public static ApplicationVersion FromParametersFile()
        {
            var file = typeof(ApplicationVersion).Assembly.GetCustomAttributes<VirtualFileAttribute>().First(f => f.Name == "Version.xml");
            return FromString((string)XDocument.Parse(file.Content).Root.Element("Singleplayer").Attribute("Value"));
        }

        public override string ToString() => $"v{Major}.{Minor}.{Revision}";
    }
}
