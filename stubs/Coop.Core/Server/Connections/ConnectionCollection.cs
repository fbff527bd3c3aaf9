// Stand-in for the coop framework's open connections, in the order they opened.
using System.Collections;

namespace Coop.Core.Server.Connections
{
    /// <summary>
    /// Adds under a lock; enumeration walks a copy taken under that lock.
    /// </summary>
    public sealed class ConnectionCollection : IConnectionCollection
    {
        private readonly List<IConnectionLogic> _connections = new List<IConnectionLogic>();

        public void Add(IConnectionLogic connection)
        {
            lock (_connections)
                _connections.Add(connection);
        }

        public IEnumerator<IConnectionLogic> GetEnumerator()
        {
            lock (_connections)
                return _connections.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
