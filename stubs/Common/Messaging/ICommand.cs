// Stand-in for the coop framework's command: a message that asks for a change.
namespace Common.Messaging
{
    public interface ICommand : IMessage
    {
    }
}
