// Stand-in for the coop framework's server: made, it marks this process as the server and registers
// the server's services; it listens on the join port and has the engine load the hosted save from
// its "Game Saves" folder; once the campaign is ready, its object manager knows the campaign's
// heroes, clans, kingdoms, parties and settlements by their ids.
using Common;
using Common.Commands;
using Common.Messaging;
using Common.Network;
using Coop.Core.Server.Connections;
using Coop.Core.Server.Services.Session.Messages;
using GameInterface;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Coop.Core.Server
{
    public sealed class CoopServer
    {
        public CoopServer()
        {
            ModInformation.IsServer = true;
            ContainerProvider.Register<INetwork>(Network);
            ContainerProvider.Register<IConnectionCollection>(Connections);
            ContainerProvider.Register<IPlayerManager>(Players);
            ContainerProvider.Register<IObjectManager>(Objects);
            ContainerProvider.Register<ICoopCommandRegistry>(Commands);
            ContainerProvider.Register<ICoopCommandArgsFactory>(new CoopCommandArgsFactory());
            ContainerProvider.Register<IGameInterface>(new CoopGameInterface());
        }

        public ServerNetwork Network { get; } = new ServerNetwork();

        public ConnectionCollection Connections { get; } = new ConnectionCollection();

        public CoopCommandRegistry Commands { get; } = new CoopCommandRegistry();

        public PlayerManager Players { get; } = new PlayerManager();

        public ObjectManager Objects { get; } = new ObjectManager();

        public string Password { get; private set; }

        public bool IsCampaignReady { get; private set; }

        // A save that is not in the engine's save folder never starts loading.
        public void HostSaveGame(string saveName, string password, int port)
        {
            Password = password;
            Network.Start(port);
            MessageBroker.Instance.Publish(this, new ServerListening());
            var save = TaleWorlds.Library.Common.PlatformFileHelper.GetFileFullPath(
                new PlatformFilePath(new PlatformDirectoryPath(PlatformFileType.User, "Game Saves"), saveName + ".sav"));
            if (!File.Exists(save))
                return;
            MBGameManager.StartNewGame(new SandBoxGameManager(() => new Campaign(CampaignGameMode.Campaign, null)));
        }

        // Once the campaign has loaded, its objects are known by their ids.
        public void SignalCampaignReady()
        {
            IsCampaignReady = true;
            var objects = MBObjectManager.Instance;
            foreach (var obj in objects.GetObjectTypeList<Hero>().Concat<MBObjectBase>(objects.GetObjectTypeList<Clan>())
                .Concat(objects.GetObjectTypeList<Kingdom>()).Concat(MobileParty.All).Concat(Settlement.All))
                Objects.AddExisting(obj.StringId, obj);
        }
    }
}
