// Stand-in for the engine's running game.
namespace TaleWorlds.Core
{
    public interface IGameStarter
    {
    }

    public class Game
    {
        public static Game Current { get; internal set; }
    }
}
