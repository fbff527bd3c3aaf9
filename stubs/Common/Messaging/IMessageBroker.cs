// Stand-in for the coop framework's message broker: subscriptions to a type of message, and its
// publication.
namespace Common.Messaging
{
    public interface IMessageBroker
    {
        void Subscribe<T>(Action<MessagePayload<T>> handler);

        void Unsubscribe<T>(Action<MessagePayload<T>> handler);

        void Publish<T>(object source, T message);
    }
}
