// Stand-in for the engine's set of equipment a culture dresses its heroes in.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public sealed class MBEquipmentRoster : MBObjectBase
    {
        public MBEquipmentRoster(string stringId) : base(stringId)
        {
        }
    }
}
