// Stand-in for the engine's game state manager: the game's states and the one on top.
namespace TaleWorlds.Core
{
    public class GameStateManager
    {
        public static GameStateManager Current { get; set; }

        public GameState ActiveState { get; set; }
    }
}
