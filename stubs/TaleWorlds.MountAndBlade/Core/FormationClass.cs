// Stand-in for the engine's formation classes of troops.
namespace TaleWorlds.Core
{
    public enum FormationClass
    {
        Infantry,
        Ranged,
        Cavalry,
        HorseArcher,
    }
}
