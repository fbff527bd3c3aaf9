// Stand-in for the engine's object manager: the running game's objects, as the campaign or a caller
// registers them.
namespace TaleWorlds.ObjectSystem
{
    public sealed class MBObjectManager
    {
        private readonly List<MBObjectBase> _objects = new List<MBObjectBase>();

        public static MBObjectManager Instance { get; internal set; }

        public T RegisterObject<T>(T obj) where T : MBObjectBase
        {
            _objects.Add(obj);
            return obj;
        }

        public T GetObject<T>(string objectName) where T : MBObjectBase =>
            _objects.OfType<T>().FirstOrDefault(obj => obj.StringId == objectName);

        public List<T> GetObjectTypeList<T>() where T : MBObjectBase => _objects.OfType<T>().ToList();
    }
}
