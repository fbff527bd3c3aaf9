// Stand-in for the engine's running game.
namespace TaleWorlds.Core
{
    public interface IGameStarter
    {
    }

    public class Game
    {
        public static Game Current { get; internal set; }

        public GameType GameType { get; private set; }

        public TaleWorlds.ObjectSystem.MBObjectManager ObjectManager => TaleWorlds.ObjectSystem.MBObjectManager.Instance;

        // The new game becomes the current one, with an empty object manager of its own.
        internal static Game CreateGame(GameType gameType)
        {
            TaleWorlds.ObjectSystem.MBObjectManager.Instance = new TaleWorlds.ObjectSystem.MBObjectManager();
            return Current = new Game { GameType = gameType };
        }
    }
}
