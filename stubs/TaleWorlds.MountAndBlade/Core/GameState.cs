// Stand-in for the engine's game state, a screen of the game (the map, a menu...).
namespace TaleWorlds.Core
{
    public abstract class GameState
    {
    }
}
