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

        // The game's data is the ids of its objects, one a line. The driver writes it with the
        // metadata, and the result is reported when the write ends.
        public void Save(TaleWorlds.SaveSystem.MetaData metaData, string saveName, TaleWorlds.SaveSystem.ISaveDriver driver, Action<TaleWorlds.Library.SaveResult> onSaved)
        {
            var ids = ObjectManager?.GetObjectTypeList<TaleWorlds.ObjectSystem.MBObjectBase>().Select(o => o.StringId) ?? Enumerable.Empty<string>();
            driver.Save(saveName, metaData, System.Text.Encoding.UTF8.GetBytes(string.Join("\n", ids)))
                .ContinueWith(write => onSaved(write.IsCompletedSuccessfully ? write.Result : TaleWorlds.Library.SaveResult.FileDriverFailure));
        }
    }
}
