/*
 * Tracks server connections through broker messages, each of which sets a shared changed flag that
 * Pump checks when called with a tick count. Connect and disconnect events add and remove peers in
 * a static token store, and validation stores the player id there. Rosters are rebuilt on demand
 * from the resolved connection collection, plus player and hero lookups. All state is static and
 * used through one private instance, so nothing is recorded until Subscribe runs. Other members
 * expose counts, listening status, sorted snapshots and a console listing.
 */
using System.Net;
using App;
using App.Checks;
using App.Localization;
using Common.Messaging;
using Coop.Core.Server.Connections;
using Coop.Core.Server.Connections.Messages;
using Coop.Core.Server.Services.Session.Messages;
using GameInterface;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using GameInterface.Services.Players.Data;
using LiteNetLib;
using TaleWorlds.CampaignSystem;
using Player = GameInterface.Services.Players.Data.Player;
using PlayerDisconnected = Common.Network.Messages.PlayerDisconnected;

namespace DedicatedServer;

/// <summary>
///     Keeps the host's player roster: who is connected and which character each player owns.
/// </summary>
public sealed class PlayerRoster
{
  /// <summary>
  /// Minimum gap in ticks between publishes when nothing changed; a change bypasses it.
  /// </summary>
  private const int PublishThrottleTicks = 75;
  /// <summary>
  /// Per-peer token store shared by every handler and reader: entries are registered on connect,
  /// given a player id on validation and removed on disconnect.
  /// </summary>
  private static readonly TokenStore<NetPeer> PendingCounts = new(null);
  private static readonly PlayerRoster Instance = new();
  private static bool subscribed;
  /// <summary>
  /// Set by every message handler and by ResetPending, and cleared by Pump once it starts a
  /// rebuild.
  /// </summary>
  private static volatile bool changed;
  private static volatile bool serverListening;
  private static int lastPublishTick;
  private static string lastPublishedNames;
  private static int serverPort;
  private PlayerRoster() { }

  public static void Subscribe()
  {
    // The guard keeps repeat calls from registering the handlers a second time.
    if (subscribed) return;
    subscribed = true;
    MessageBroker.Instance.Subscribe<PlayerConnected>(Instance.OnPlayerConnected);
    MessageBroker.Instance.Subscribe<PlayerDisconnected>(Instance.OnPlayerDisconnected);
    MessageBroker.Instance.Subscribe<NetworkPlayerCampaignEntered>(Instance.OnPlayerCampaignEntered);
    MessageBroker.Instance.Subscribe<NetworkClientValidate>(Instance.OnClientValidated);
    MessageBroker.Instance.Subscribe<ServerListening>(Instance.OnServerListening);
  }

  private void OnPlayerConnected(MessagePayload<PlayerConnected> e)
  {
    var peer = e.What.PlayerPeer;
    Console.WriteLine(
        $"{StringTable.CachedString580()}{peer?.Id}{StringTable.CachedString581()}{((IPEndPoint)peer)?.Address}");
    PendingCounts.Register(peer);
    changed = true;
  }

  private void OnPlayerDisconnected(MessagePayload<PlayerDisconnected> e)
  {
    var peer = e.What.PlayerId;
    Console.WriteLine(
        $"{StringTable.CachedString582()}{peer?.Id}{StringTable.Text097()}{e.What.DisconnectInfo.Reason}{StringTable.Text068()}");
    PendingCounts.Remove(peer);
    changed = true;
  }

  private void OnPlayerCampaignEntered(MessagePayload<NetworkPlayerCampaignEntered> e)
  {
    Console.WriteLine($"{StringTable.CachedString583()}{(e.Who as NetPeer)?.Id}");
    changed = true;
  }

  private void OnClientValidated(MessagePayload<NetworkClientValidate> e)
  {
    // Binds the validated player id to the peer's token, where GetPlayerIdFor and the roster read
    // it back.
    PendingCounts.SetToken(e.Who as NetPeer, e.What.PlayerId);
    changed = true;
  }

  private void OnServerListening(MessagePayload<ServerListening> e)
  {
    // The port is stored before the listening flag is set, so ListeningPort does not report
    // listening ahead of the stored port.
    serverPort = CoopServerHost.GetActivePort();
    serverListening = true;
    changed = true;
  }

  /// <summary>
  ///     Wipes the published player names and marks them dirty so the next pump publishes again.
  /// </summary>
  internal static void ResetPending()
  {
    lastPublishedNames = null;
    changed = true;
  }

  public static void Pump(int tick)
  {
    // Skips unless something changed or at least 75 ticks passed since the last publish. With the
    // last publish at 100 and no change, tick 150 returns here while tick 175 rebuilds.
    if (!changed && tick - lastPublishTick < PublishThrottleTicks) return;
    changed = false;
    lastPublishTick = tick;

    var names = Names();
    // Identical output is not written again, so a periodic rebuild with nothing new stays silent.
    if (names == lastPublishedNames) return;
    lastPublishedNames = names;
    ServerConsole.WriteReply(names);
  }

  /// <summary>The owning player's character name, or <c>null</c> while it is not bound yet.</summary>
  internal static string GetHeroName(NetPeer peer)
  {
    return PlayerOf(peer)?.Name?.ToString();
  }

  private static Hero PlayerOf(NetPeer peer)
  {
    if (peer is null) return null;

    // A missing service, an unknown player or an empty hero id gives null instead of throwing.
    if (!ContainerProvider.TryResolve<IPlayerManager>(out var players)
        || !players.TryGetPlayer(peer, out Player player)
        || string.IsNullOrEmpty(player.HeroId))
      return null;

    if (!ContainerProvider.TryResolve<IObjectManager>(out var objectManager)
        || !objectManager.TryGetObject(player.HeroId, out Hero hero))
      return null;

    return hero;
  }

  private static List<Record> Roster()
  {
    var list = new List<Record>();
    if (!ContainerProvider.TryResolve<IConnectionCollection>(out var connections)) return list;

    foreach (var connection in connections)
    {
      // Connections without a peer are skipped. A peer with no token still gets an entry, with its
      // token fields left null.
      if (connection?.Peer is not { } peer) continue;
      PendingCounts.TryGetToken(peer, out var pending);
      var hero = PlayerOf(peer);
      list.Add(PlayerSnapshot2.CreateEntry(
          peer.Id, hero?.Name?.ToString(), hero?.StringId, StateName(connection.State),
          $"{((IPEndPoint)peer).Address}{StringTable.Text098()}{((IPEndPoint)peer).Port}", pending));
    }

    // Sorting by peer number keeps the order stable between rebuilds, which lets the equality
    // check in Pump suppress unchanged output.
    list.Sort(static (a, b) => a.Number.CompareTo(b.Number));
    return list;
  }

  private static string StateName(object state)
  {
    var name = state?.GetType().Name;
    // Known state type names map to table labels, a null state gets its own label, and any other
    // type name is passed through unchanged.
    if (name == StringTable.CachedString584()) return StringTable.CachedString590();
    if (name == StringTable.CachedString585()) return StringTable.CachedString591();
    if (name == StringTable.CachedString586()) return StringTable.CachedString592();
    if (name == StringTable.CachedString587()) return StringTable.CachedString376();
    if (name == StringTable.CachedString588()) return StringTable.CachedString593();
    if (name == StringTable.CachedString589()) return StringTable.CachedString594();
    if (name == null) return StringTable.CachedString595();
    return state.GetType().Name;
  }

  private static string Names()
  {
    // The process environment decides whether the detailed Caption field is included.
    return PlayerSnapshot2.Serialize(Roster(), Environment.GetEnvironmentVariable);
  }

  /// <summary>The player id the peer's handshake carried, or <c>null</c> until it carries one.</summary>
  internal static string GetPlayerIdFor(NetPeer peer)
  {
    if (!PendingCounts.TryGetToken(peer, out var pending)) return null;
    return pending?.GetInitialToken();
  }

  /// <summary>Connected players for the server report.</summary>
  internal static int CountConnections()
  {
    // Builds a full roster just to count it, so only connections with a peer are counted, and the
    // result is 0 when the collection cannot be resolved.
    return Roster().Count;
  }

  internal static bool IsServerListening => serverListening;

  /// <summary>The server's listen port once it listens, else <c>null</c>.</summary>
  internal static int? ListeningPort => serverListening ? serverPort : null;

  /// <summary>One entry per connection: who it is and the state its network logic is in.</summary>
  internal static PlayerSnapshot[] GetSortedPlayers()
  {
    // Unlike Roster, names come from the token store rather than heroes, and status is the raw
    // state type name. Order is by name, then by id, both compared ordinally.
    if (!ContainerProvider.TryResolve<IConnectionCollection>(out var connections)) return Array.Empty<PlayerSnapshot>();

    return connections
        .Where(static c => c?.Peer is not null)
        .Select(static c =>
        {
          PendingCounts.TryGetToken(c.Peer, out var token);
          var snapshot = new PlayerSnapshot();
          snapshot.SetPlayerName(token?.GetToken());
          snapshot.SetPlayerId(token?.GetInitialToken());
          snapshot.SetIsConnected(true);
          snapshot.SetStatus(c.State?.GetType().Name ?? StringTable.GetString855());
          return snapshot;
        })
        .OrderBy(static s => s.GetPlayerName(), StringComparer.Ordinal)
        .ThenBy(static s => s.GetPlayerId(), StringComparer.Ordinal)
        .ToArray();
  }

  /// <summary>
  ///     Prints the current roster to the console.
  /// </summary>
  internal static void PrintRoster()
  {
    var names = Roster();
    // An empty roster prints a single table message. Otherwise each row strips control characters
    // from the name and left-aligns the name and state in columns of 24 and 18 characters.
    if (names.Count == 0)
    {
      Console.WriteLine(StringTable.CachedString596());
      return;
    }

    Console.WriteLine($"{StringTable.Text117()}{names.Count}{StringTable.CachedString597()}");
    foreach (var entry in names)
      Console.WriteLine(
          $"{StringTable.CachedString598()}{entry.Number}{StringTable.CachedString599()}{JsonFormatter.StripControlChars(entry.Prefix) ?? StringTable.CachedString600(),-24}{StringTable.CachedString599()}{entry.Label,-18}{StringTable.CachedString599()}{entry.Tag}");
  }
}
