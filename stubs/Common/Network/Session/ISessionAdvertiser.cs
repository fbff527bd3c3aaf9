// Stand-in for the coop framework's session advertiser: what lists the server for players to find.
namespace Common.Network.Session
{
    public interface ISessionAdvertiser
    {
        void StopAdvertising();
    }
}
