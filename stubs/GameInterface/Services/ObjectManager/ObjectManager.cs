// Stand-in for the coop framework's object manager: it finds the objects added to it, by id and
// type, and the id of an object; the id of a mobile party also finds its party.
using System.Collections.Concurrent;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Services.ObjectManager
{
    public sealed class ObjectManager : IObjectManager
    {
        private readonly ConcurrentDictionary<string, object> _objects = new ConcurrentDictionary<string, object>();

        public bool AddExisting(string id, object obj) => _objects.TryAdd(id, obj);

        public bool TryGetObject<T>(string id, out T obj)
        {
            var found = _objects.TryGetValue(id, out var held) && (held is T || (held = (held as MobileParty)?.Party) is T);
            obj = found ? (T)held : default;
            return found;
        }

        public bool TryGetId(object obj, out string id)
        {
            id = _objects.FirstOrDefault(pair => ReferenceEquals(pair.Value, obj)).Key;
            return id != null;
        }
    }
}
