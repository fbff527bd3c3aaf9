// Stand-in for the engine's module descriptor: a module's id, version and sub-modules, read from
// its SubModule.xml.
using TaleWorlds.Library;

namespace TaleWorlds.ModuleManager
{
    public class ModuleInfo
    {
        public ModuleInfo(string id, ApplicationVersion version, List<SubModuleInfo> subModules)
        {
            Id = id;
            Version = version;
            SubModules = subModules;
        }

        public string Id { get; }

        public ApplicationVersion Version { get; }

        public List<SubModuleInfo> SubModules { get; }
    }
}
