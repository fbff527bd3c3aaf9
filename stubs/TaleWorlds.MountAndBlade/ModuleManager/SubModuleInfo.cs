// Stand-in for the engine's sub-module descriptor: a DLL and the class the engine creates from it.
namespace TaleWorlds.ModuleManager
{
    public class SubModuleInfo
    {
        public SubModuleInfo(string dllName, string subModuleClassType)
        {
            DLLName = dllName;
            SubModuleClassType = subModuleClassType;
        }

        public string DLLName { get; }

        public string SubModuleClassType { get; }
    }
}
