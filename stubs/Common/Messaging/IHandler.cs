// Stand-in for the coop framework's message handler: a service that acts on the messages of one
// part of the game.
namespace Common.Messaging
{
    public interface IHandler
    {
    }
}
