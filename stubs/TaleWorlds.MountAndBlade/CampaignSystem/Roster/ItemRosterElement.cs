// Stand-in for the engine's entry of an item list: a piece of equipment and how many.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Roster
{
    public struct ItemRosterElement
    {
        public ItemRosterElement(EquipmentElement equipmentElement, int amount)
        {
            EquipmentElement = equipmentElement;
            Amount = amount;
        }

        public EquipmentElement EquipmentElement { get; }

        public int Amount { get; internal set; }
    }
}
