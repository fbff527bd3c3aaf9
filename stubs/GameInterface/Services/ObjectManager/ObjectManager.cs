// Stand-in for the coop framework's object manager: it finds the objects added to it, by id and
// type.
using System.Collections.Concurrent;

namespace GameInterface.Services.ObjectManager
{
    public sealed class ObjectManager : IObjectManager
    {
        private readonly ConcurrentDictionary<string, object> _objects = new ConcurrentDictionary<string, object>();

        public bool AddExisting(string id, object obj) => _objects.TryAdd(id, obj);

        public bool TryGetObject<T>(string id, out T obj)
        {
            var found = _objects.TryGetValue(id, out var held) && held is T;
            obj = found ? (T)held : default;
            return found;
        }
    }
}
