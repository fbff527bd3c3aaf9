// Stand-in for the engine's weapon data of an item: its class of weapon.
namespace TaleWorlds.Core
{
    public sealed class WeaponComponentData
    {
        public WeaponClass WeaponClass { get; set; }
    }
}
