// Stand-in for the engine's item list of a party: its entries, each a piece of equipment and how
// many, and its version, raised by each change. An entry that runs out is removed.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Roster
{
    public sealed class ItemRoster
    {
        private readonly List<ItemRosterElement> _data = new List<ItemRosterElement>();

        public int VersionNo { get; private set; }

        public void UpdateVersion() => VersionNo++;

        public int Count => _data.Count;

        public ItemRosterElement GetElementCopyAtIndex(int index) => _data[index];

        public int FindIndexOfItem(ItemObject item) => _data.FindIndex(element => element.EquipmentElement.Item == item);

        public int AddToCounts(ItemObject item, int number) => AddToCounts(new EquipmentElement(item), number);

        public int AddToCounts(EquipmentElement rosterElement, int number)
        {
            var index = _data.FindIndex(element => element.EquipmentElement.Equals(rosterElement));
            if (index < 0)
            {
                if (number <= 0)
                    return -1;
                _data.Add(new ItemRosterElement(rosterElement, 0));
                index = _data.Count - 1;
            }
            var changed = _data[index];
            changed.Amount += number;
            if (changed.Amount > 0)
                _data[index] = changed;
            else
                _data.RemoveAt(index);
            UpdateVersion();
            return changed.Amount > 0 ? index : -1;
        }
    }
}
