// Stand-in for the coop framework's module entry, which the engine creates when it loads the Coop
// module. As the framework's own entry does when it sets up its services, its load brings the
// framework's messaging, game interface and network into the game, with the libraries they use:
// LiteNetLib and protobuf-net, the wire format of its messages.
using Common.Messaging;
using GameInterface;
using LiteNetLib;
using ProtoBuf;
using TaleWorlds.MountAndBlade;

namespace Coop.Core
{
    public sealed class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad() =>
            GC.KeepAlive(new[] { typeof(MessageBroker), typeof(ContainerProvider), typeof(NetPeer), typeof(ProtoContractAttribute) });
    }
}
