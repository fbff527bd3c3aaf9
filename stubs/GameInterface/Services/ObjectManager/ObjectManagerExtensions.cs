// Stand-in for the coop framework's object lookup that logs an id it cannot find.
using TaleWorlds.Library;

namespace GameInterface.Services.ObjectManager
{
    public static class ObjectManagerExtensions
    {
        public static bool TryGetObjectWithLogging<T>(this IObjectManager objectManager, string id, out T obj)
        {
            if (objectManager.TryGetObject(id, out obj))
                return true;
            Debug.Print($"No {typeof(T).Name} with id {id}");
            return false;
        }
    }
}
