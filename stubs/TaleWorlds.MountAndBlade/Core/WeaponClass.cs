// Stand-in for the engine's classes of weapons.
namespace TaleWorlds.Core
{
    public enum WeaponClass
    {
        Undefined,
        OneHandedSword,
        Bow,
    }
}
