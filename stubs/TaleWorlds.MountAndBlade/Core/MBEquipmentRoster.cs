// Stand-in for the engine's set of equipment a culture dresses its heroes in: its default equipment.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public sealed class MBEquipmentRoster : MBObjectBase
    {
        public MBEquipmentRoster(string stringId) : base(stringId)
        {
        }

        public Equipment DefaultEquipment { get; set; } = new Equipment();
    }
}
