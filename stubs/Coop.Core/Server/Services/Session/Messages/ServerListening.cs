// Stand-in for the coop framework's message that the server listens for players.
using Common.Messaging;

namespace Coop.Core.Server.Services.Session.Messages
{
    public sealed class ServerListening : IMessage
    {
    }
}
