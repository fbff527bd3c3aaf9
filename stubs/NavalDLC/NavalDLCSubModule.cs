// Stand-in for the naval DLC's sub-module, which has the engine load the DLC's assembly.
using TaleWorlds.MountAndBlade;

namespace NavalDLC
{
    public class NavalDLCSubModule : MBSubModuleBase
    {
    }
}
