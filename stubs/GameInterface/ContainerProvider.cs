// Stand-in for the coop framework's service container: it resolves the service last registered
// for a type.
using System.Collections.Concurrent;

namespace GameInterface
{
    public static class ContainerProvider
    {
        private static readonly ConcurrentDictionary<Type, object> Services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T service) => Services[typeof(T)] = service;

        public static bool TryResolve<T>(out T service)
        {
            var found = Services.TryGetValue(typeof(T), out var registered);
            service = found ? (T)registered : default;
            return found;
        }
    }
}
