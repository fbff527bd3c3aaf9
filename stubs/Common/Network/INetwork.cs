// Stand-in for the coop framework's server network.
using Common.Messaging;
using LiteNetLib;

namespace Common.Network
{
    public interface INetwork
    {
        void SendAll(IMessage message);

        void Send(NetPeer netPeer, IMessage message);
    }
}
