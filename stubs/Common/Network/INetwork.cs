// Stand-in for the coop framework's server network.
using Common.Messaging;

namespace Common.Network
{
    public interface INetwork
    {
        void SendAll(IMessage message);
    }
}
