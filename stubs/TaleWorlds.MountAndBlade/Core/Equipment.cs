// Stand-in for the engine's set of equipment: an item for each slot.
namespace TaleWorlds.Core
{
    public sealed class Equipment
    {
        private readonly EquipmentElement[] _itemSlots = new EquipmentElement[(int)EquipmentIndex.NumEquipmentSetSlots];

        public EquipmentElement this[int index]
        {
            get => _itemSlots[index];
            set => _itemSlots[index] = value;
        }
    }
}
