// Stand-in for the coop adapter's (CoopModPatch.dll) bridge that runs clients' Improved Garrisons requests on the server.
using ImprovedGarrisons.SaveSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.ObjectSystem;

namespace CoopModPatch.Adapters.ImprovedGarrisons
{
    public sealed class IGBridge
    {
        // The replies sent, in order, with the player each went to.
        public static readonly List<(object Peer, string Text, uint Color)> Sent = new List<(object, string, uint)>();

        public static void Ack(object peer, string text, uint color)
        {
            lock (Sent)
                Sent.Add((peer, text, color));
        }

        // Sets a town's settings, or copies them to the towns named, or to every other town or castle.
        public void Execute(IGRequest request, object peer)
        {
            var source = MBObjectManager.Instance.GetObject<Settlement>(request.SettlementId);
            if (source?.Town == null)
                return;
            var town = source.Town.Name.ToString();
            if (request.Kind == "Set")
            {
                IGSettingsStore.Put(town, request.StrArg);
                return;
            }
            var targets = request.Kind == "CopySpecific"
                ? request.StrArg.Split(';').Select(MBObjectManager.Instance.GetObject<Settlement>)
                : request.Kind == "CopyAll"
                    ? Settlement.All.Where(s => s != source && s.Town != null && s.IsCastle == (request.StrArg == "castles"))
                    : Enumerable.Empty<Settlement>();
            GarrisonBehavior.Instance.SettlementSettingsData.TryGetValue(town, out var settings);
            foreach (var target in targets.Where(s => s?.Town != null))
                IGSettingsStore.Put(target.Town.Name.ToString(), settings);
        }
    }
}
