// Stand-in for the engine's occupations of characters.
namespace TaleWorlds.Core
{
    public enum Occupation
    {
        NotAssigned,
        Lord,
        Wanderer,
        Soldier,
        Mercenary,
        Villager,
        Bandit,
        Outlaw,
        ChildTroop,
        Guard,
        Gangster,
    }
}
