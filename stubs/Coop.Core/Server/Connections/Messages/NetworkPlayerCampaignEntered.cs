// Stand-in for the coop framework's message that a client entered the campaign.
using Common.Messaging;

namespace Coop.Core.Server.Connections.Messages
{
    public sealed class NetworkPlayerCampaignEntered : IMessage
    {
    }
}
