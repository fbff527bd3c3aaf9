// Stand-in for the coop framework's delivered message: who sent it and what it is.
namespace Common.Messaging
{
    public sealed class MessagePayload<T>
    {
        public MessagePayload(object who, T what)
        {
            Who = who;
            What = what;
        }

        public object Who { get; }

        public T What { get; }
    }
}
