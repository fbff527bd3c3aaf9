// Stand-in for the coop framework's Steam session: it lists the server for players to find until
// told to stop, and pumps Steam's callbacks each frame.
using Common;
using Common.Network.Session;
using Steamworks;

namespace Coop.Core.Common.Session
{
    public sealed class CoopSession : IUpdateable, ISessionAdvertiser
    {
        public bool IsAdvertising { get; private set; } = true;

        public void Update(TimeSpan frameTime) => SteamAPI.RunCallbacks();

        public void StopAdvertising() => IsAdvertising = false;
    }
}
