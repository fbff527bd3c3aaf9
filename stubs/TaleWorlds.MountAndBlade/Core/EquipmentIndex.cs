// Stand-in for the engine's equipment slots, in slot order.
namespace TaleWorlds.Core
{
    public enum EquipmentIndex
    {
        Weapon0,
        Weapon1,
        Weapon2,
        Weapon3,
        ExtraWeaponSlot,
        Head,
        Body,
        Leg,
        Gloves,
        Cape,
        Horse,
        HorseHarness,
        NumEquipmentSetSlots,
    }
}
