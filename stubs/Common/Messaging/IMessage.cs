// Stand-in for the coop framework's message: anything the broker or the network carries.
namespace Common.Messaging
{
    public interface IMessage
    {
    }
}
