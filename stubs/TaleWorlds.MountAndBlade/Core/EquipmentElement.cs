// Stand-in for the engine's piece of equipment: an item in a slot or a stack of an item list.
namespace TaleWorlds.Core
{
    public readonly struct EquipmentElement : IEquatable<EquipmentElement>
    {
        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }

        public ItemObject Item { get; }

        public bool Equals(EquipmentElement other) => Item == other.Item;

        public override bool Equals(object obj) => obj is EquipmentElement other && Equals(other);

        public override int GetHashCode() => Item?.GetHashCode() ?? 0;
    }
}
