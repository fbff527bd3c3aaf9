// Stand-in for the engine's module list: the modules that the command line's _MODULES_ names, in
// the Modules folder two levels above the engine's bin.
using System.Xml.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.ModuleManager
{
    public static class ModuleHelper
    {
        private static string ModulesRoot => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "Modules"));

        private static IEnumerable<string> ActiveIds =>
            Array.Find(Environment.GetCommandLineArgs(), arg => arg.StartsWith("_MODULES_*", StringComparison.Ordinal))?
                .Split('*', StringSplitOptions.RemoveEmptyEntries).Where(id => id != "_MODULES_") ?? Enumerable.Empty<string>();

        public static bool IsModuleActive(string moduleId) => ActiveIds.Contains(moduleId);

        public static string GetModuleFullPath(string moduleId) => Path.Combine(ModulesRoot, moduleId) + Path.DirectorySeparatorChar;

        // Null for a module with no readable SubModule.xml.
        public static ModuleInfo GetModuleInfo(string moduleId)
        {
            try
            {
                var module = XDocument.Load(Path.Combine(GetModuleFullPath(moduleId), "SubModule.xml")).Root;
                var version = (string)module.Element("Version")?.Attribute("value");
                var subModules = module.Element("SubModules")?.Elements("SubModule")
                    .Select(s => new SubModuleInfo((string)s.Element("DLLName")?.Attribute("value"), (string)s.Element("SubModuleClassType")?.Attribute("value")))
                    .ToList() ?? new List<SubModuleInfo>();
                return new ModuleInfo(moduleId, version == null ? ApplicationVersion.Empty : ApplicationVersion.FromString(version), subModules);
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is FormatException)
            {
                return null;
            }
        }

        public static IEnumerable<ModuleInfo> GetActiveModules() => ActiveIds.Select(GetModuleInfo).Where(module => module != null).ToList();
    }
}
