// Stand-in for the engine's sides of a battle.
namespace TaleWorlds.Core
{
    public enum BattleSideEnum
    {
        None = -1,
        Defender,
        Attacker,
    }
}
