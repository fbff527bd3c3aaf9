// Stand-in for the coop framework's message broker: each published message goes to every live
// subscriber of its type, in the order they subscribed.
namespace Common.Messaging
{
    /// <summary>
    /// Keeps weak subscriptions per message type; Publish drops dead ones, copies the list under
    /// the lock, then calls each handler outside it.
    /// </summary>
    public class MessageBroker : IMessageBroker
    {
        private readonly Dictionary<Type, List<WeakDelegate>> _subscribers = new Dictionary<Type, List<WeakDelegate>>();

        public static MessageBroker Instance { get; } = new MessageBroker();

        public void Subscribe<T>(Action<MessagePayload<T>> handler)
        {
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(typeof(T), out var list))
                    _subscribers[typeof(T)] = list = new List<WeakDelegate>();
                list.Add(new WeakDelegate(handler));
            }
        }

        public void Unsubscribe<T>(Action<MessagePayload<T>> handler)
        {
            lock (_subscribers)
                if (_subscribers.TryGetValue(typeof(T), out var list))
                    list.RemoveAll(d => d.Is(handler));
        }

        public void Publish<T>(object source, T message)
        {
            WeakDelegate[] targets;
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(typeof(T), out var list))
                    return;
                list.RemoveAll(d => !d.IsAlive);
                targets = list.ToArray();
            }
            var payload = new MessagePayload<T>(source, message);
            foreach (var target in targets)
                target.Invoke(new object[] { payload });
        }
    }
}
