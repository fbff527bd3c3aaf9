// Stand-in for the coop framework's chat channels; a direct message goes to one player.
namespace GameInterface.Services.Chat.Messages
{
    public enum ChatChannel
    {
        Global,
        Kingdom,
        Direct,
    }
}
