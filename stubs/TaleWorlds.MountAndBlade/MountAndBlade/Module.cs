// Stand-in for the engine's module manager: the sub-modules the starter loaded, in load order.
namespace TaleWorlds.MountAndBlade
{
    public sealed class Module
    {
        private readonly List<MBSubModuleBase> _subModules = new List<MBSubModuleBase>();

        public static Module CurrentModule { get; } = new Module();

        public TaleWorlds.Core.GameStateManager GlobalGameStateManager { get; } = new TaleWorlds.Core.GameStateManager();

        internal IReadOnlyList<MBSubModuleBase> SubModules => _subModules;

        internal void AddSubModule(MBSubModuleBase subModule) => _subModules.Add(subModule);
    }
}
