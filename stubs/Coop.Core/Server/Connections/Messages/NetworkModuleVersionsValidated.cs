// Stand-in for the coop framework's message that a client's module versions matched the server's.
using Common.Messaging;

namespace Coop.Core.Server.Connections.Messages
{
    public sealed class NetworkModuleVersionsValidated : IMessage
    {
    }
}
