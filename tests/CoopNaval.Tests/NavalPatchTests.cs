/*
 * Tests the naval module's patches by calling patched campaign behaviours directly on a small
 * in-memory campaign. The static constructor loads the module once for all tests. Each test
 * instance then creates a fresh CoopServer, campaign and port, and registers its parties with the
 * server's object and player registries. Many tests clear ModInformation.IsServer partway through
 * to see the client side of the same call. Published subscribes to the message broker around an
 * action and returns what the patches sent, so a test can check a request that replaced a direct
 * change. Tests run one at a time because they share the broker, the IsServer flag and the loaded
 * module.
 */
using System.Runtime.CompilerServices;
using Common;
using Common.Messaging;
using Coop.Naval;
using Coop.Naval.CampaignBehaviors.Messages;
using Coop.Naval.Notifications.Messages;
using Coop.Naval.PortScreen;
using Coop.Naval.PortScreen.Data;
using Coop.Naval.PortScreen.Interfaces;
using Coop.Naval.PortScreen.Messages;
using Coop.Core.Server;
using GameInterface.Policies;
using GameInterface.Services.MobileParties.Messages.Behavior;
using GameInterface.Services.Players.Data;
using LiteNetLib;
using NavalDLC.CampaignBehaviors;
using NavalDLC.CharacterDevelopment;
using NavalDLC.ViewModelCollection.Port.PortScreenHandlers;
using ProtoBuf;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoopNaval.Tests;

/// <summary>
/// The module loaded once, as the engine loads it; each test makes the coop framework's server, as
/// the host does, builds a naval campaign on the stand-ins and calls the patched behaviours on the
/// server or, once a case clears the server flag, on a client.
/// </summary>
public class NavalPatchTests
{
    /// <summary>
    /// The server is created before the campaign and the port, so the constructor's call to Party
    /// can already register objects and players with it.
    /// </summary>
    private readonly CoopServer _server = new();
    /// <summary>
    /// Game.CreateGame wraps the campaign, and its GameType is cast back to reach the campaign
    /// itself.
    /// </summary>
    private readonly Campaign _campaign = (Campaign)Game.CreateGame(new Campaign(CampaignGameMode.Campaign, null)).GameType;
    private readonly Settlement _port = new("port");
    private readonly MobileParty _main;

    /// <summary>
    /// A static constructor runs once for the class, so the module loads a single time however many
    /// tests run.
    /// </summary>
    static NavalPatchTests()
    {
        MBSubModuleBase module = new SubModule();
        module.OnSubModuleLoad();
    }

    public NavalPatchTests()
    {
        _port.SetPortPosition(default);
        // The main party is a player's party sitting in the port, and most tests start from that.
        _campaign.MainParty = _main = Party("main", player: true);
        _main.CurrentSettlement = _port;
    }

    // A party led by the leader of its own clan, who is a player's hero when asked; the campaign
    // held none of them when the framework's server learnt its objects.
    private MobileParty Party(string id, bool player = false, float x = 0)
    {
        var hero = new Hero(id, new CharacterObject(id)) { Clan = new Clan(id) };
        var party = new MobileParty(id) { LeaderHero = hero, ActualClan = hero.Clan, Owner = hero, Position = new CampaignVec2(new Vec2(x, 0), false) };
        hero.Clan.Leader = hero;
        hero.PartyBelongedTo = party;
        _server.Objects.AddExisting(id, party);
        if (player)
            _server.Players.AddPlayer((NetPeer)RuntimeHelpers.GetUninitializedObject(typeof(NetPeer)), new Player(id) { MobilePartyId = id });
        return party;
    }

    /// <summary>
    /// Every ship has a maximum of 100 hit points, so hitPoints sets how damaged it is.
    /// </summary>
    private static Ship Ship(PartyBase owner, int value, float hitPoints = 100) =>
        new("ship") { Owner = owner, Value = value, HitPoints = hitPoints, MaxHitPoints = 100 };

    private static List<T> Published<T>(Action action)
    {
        var seen = new List<T>();
        Action<MessagePayload<T>> handler = payload => seen.Add(payload.What);
        MessageBroker.Instance.Subscribe(handler);
        action();
        // The handler is kept reachable until the action has finished.
        GC.KeepAlive(handler);
        return seen;
    }

    [Fact]
    public void AServerOnlyHandlerRunsOnTheServerForOtherPartiesAndNeverOnAClient()
    {
        var behavior = new ShipRepairCampaignBehavior();
        var ai = Party("ai");
        ai.CurrentSettlement = _port;
        var aiShip = Ship(ai.Party, 100, 40);
        var playerShip = Ship(_main.Party, 100, 40);

        // On the server, the daily tick leaves the player's ship at 40 and repairs the AI party's
        // ship to 100. After IsServer is cleared, the same AI tick leaves its ship at 40.
        behavior.DailyTickParty(_main);
        behavior.DailyTickParty(ai);
        Assert.Equal(40, playerShip.HitPoints);
        Assert.Equal(100, aiShip.HitPoints);

        aiShip.HitPoints = 40;
        ModInformation.IsServer = false;
        behavior.DailyTickParty(ai);
        Assert.Equal(40, aiShip.HitPoints);
    }

    [Fact]
    public void AWeakPirateFleetIsDisbandedUnlessAnyPlayerIsNearAndZonesAreSeenByAnyPlayer()
    {
        var behavior = new PiratesCampaignBehavior();
        var hideout = new Settlement("hideout") { IsHideout = true };
        var pirates = new Clan("pirates") { DefaultPartyTemplate = new PartyTemplateObject("pirates") };
        // The clan template has 20 men and 3 hulls. Two hulls of three counts as weak, 14 men of
        // 20 does not, and 13 men of 20 is only tried next to a player.
        pirates.DefaultPartyTemplate.Stacks.Add(new PartyTemplateStack(20));
        pirates.DefaultPartyTemplate.ShipHulls.Add(new PartyTemplateStack(3));
        MobileParty Pirate(string id, int men, int ships)
        {
            var party = new MobileParty(id) { ActualClan = pirates };
            party.MemberRoster.AddToCounts(new CharacterObject("pirate"), men);
            for (var i = 0; i < ships; i++)
                Ship(party.Party, 100);
            return party;
        }
        var fewShips = Pirate("few_ships", 20, 2);
        var fewMen = Pirate("few_men", 13, 3);
        var strong = Pirate("strong", 14, 3);
        // A second player party stands at x = 115 with a seeing range of 10. The main party is
        // moved to x = 1000, so only this player is near the pirates.
        var player = Party("player", player: true, x: 115);
        player.SeeingRange = 10;
        _main.Position = new CampaignVec2(new Vec2(1000, 0), false);

        behavior.TryRemoveWeakPirate(fewShips);
        behavior.TryRemoveWeakPirate(strong);
        Assert.DoesNotContain(fewShips, MobileParty.All);
        Assert.Contains(strong, MobileParty.All);
        // At x = 100 this fleet is 15 units from the second player, and it stays in
        // MobileParty.All.
        fewMen.Position = new CampaignVec2(new Vec2(100, 0), false);
        behavior.TryRemoveWeakPirate(fewMen);
        Assert.Contains(fewMen, MobileParty.All);

        // Both zones are 15 units from the player, who has a seeing range of 10. A radius of 6
        // gives 10 + 6 = 16, which reaches the player, and a radius of 4 gives 14, which does not.
        Assert.True(behavior.IsPointVisibleToPlayer(new PiratesCampaignBehavior.PatrolZone { Position = new CampaignVec2(new Vec2(100, 0), false), Radius = 6 }));
        Assert.False(behavior.IsPointVisibleToPlayer(new PiratesCampaignBehavior.PatrolZone { Position = new CampaignVec2(new Vec2(100, 0), false), Radius = 4 }));
    }

    [Fact]
    public void RaftStateIsClearedOnTheServerAndTheRaftMenuFollowsItOnAClient()
    {
        var behavior = new RaftStateCampaignBehavior();
        var hero = _main.LeaderHero;
        _main.IsInRaftState = true;

        // On the server, entering a settlement clears the raft state.
        behavior.OnSettlementEntered(_main, _port, hero);
        Assert.False(_main.IsInRaftState);

        // A captured player's party is found through his player record.
        _main.IsInRaftState = true;
        hero.PartyBelongedTo = null;
        // PartyBelongedTo is null here, so the party can only be reached through the player record
        // that Party registered.
        behavior.OnHeroPrisonerTaken(null, hero);
        Assert.False(_main.IsInRaftState);

        ModInformation.IsServer = false;
        _main.IsInRaftState = true;
        // On a client, entering the settlement leaves the flag alone. The raft menu then follows
        // the raft-state change events.
        behavior.OnSettlementEntered(_main, _port, hero);
        Assert.True(_main.IsInRaftState);
        behavior.OnMobilePartyRaftStateChanged(_main);
        Assert.Equal("player_raft_state", _campaign.CurrentMenuContext.GameMenu.StringId);
        _main.IsInRaftState = false;
        behavior.OnMobilePartyRaftStateChanged(_main);
        // Leaving the raft state switches the menu to its waiting variant.
        Assert.Equal("player_raft_state_wait", _campaign.CurrentMenuContext.GameMenu.StringId);
    }

    [Fact]
    public void ShipsLeftToAPlayerClanAreSoldForItsLeaderAndTheGoldIsNotified()
    {
        // Ships valued 1000 and 501 bring the leader 750 gold, which is half of their total with
        // the fraction dropped.
        Ship(_main.Party, 1000);
        Ship(_main.Party, 501);

        var notes = Published<NotifyShipsGoldRecovered>(() =>
            new NavalShipDistributionCampaignBehavior().RecoverGoldFromRemainingShipsAfterDistribution(_main));

        Assert.Equal(750, _main.LeaderHero.Gold);
        Assert.Equal(new NotifyShipsGoldRecovered(_main.ActualClan, _main.LeaderHero, 750), Assert.Single(notes));
    }

    [Fact]
    public void APortsPatrolStateIsPublishedWhenATickChangesItOnTheServerOnly()
    {
        var behavior = new NavalPatrolPartiesCampaignBehavior();
        var other = new Settlement("other");
        other.SetPortPosition(default);

        var states = Published<NavalPatrolSettlementChanged>(() =>
        {
            // Two ticks on the same port publish only once. The client tick on the other port
            // publishes nothing and queues nothing for it.
            behavior.DailyTickSettlement(_port);
            behavior.DailyTickSettlement(_port);
            ModInformation.IsServer = false;
            behavior.DailyTickSettlement(other);
        });

        // The expected message carries a time one day ahead and a null last field.
        Assert.Equal(new NavalPatrolSettlementChanged(_port, true, CampaignTime.DaysFromNow(1), null), Assert.Single(states));
        Assert.False(behavior._partyGenerationQueue.ContainsKey(other));
    }

    [Fact]
    public void ABoatswainPerkOfAPlayerRaisesHisItemVersionOnceOnTheServerAndNotOnAClient()
    {
        var behavior = new NavalVeteransWisdomCampaignBehaviour();
        var roster = _main.ItemRoster;

        var updates = Published<UpdateItemRosterVersionAfterPerkChange>(() =>
        {
            // The server call raises the roster version from 0 to 1 and publishes once. The client
            // call changes nothing.
            behavior.OnPerkOpened(_main.LeaderHero, NavalPerks.Boatswain.GildedPurse);
            ModInformation.IsServer = false;
            behavior.OnPerkOpened(_main.LeaderHero, NavalPerks.Boatswain.GildedPurse);
        });
        Assert.Equal(1, roster.VersionNo);
        Assert.Same(roster, Assert.Single(updates).ItemRoster);

        // Run through CallOriginalPolicy.RunOriginal, opening another perk raises the version
        // again, to 2.
        CallOriginalPolicy.RunOriginal(() => behavior.OnPerkOpened(_main.LeaderHero, NavalPerks.Boatswain.NavalHorde));
        Assert.Equal(2, roster.VersionNo);
    }

    [Fact]
    public void TheOrderOfBattleIsPublishedForTheMainHeroAfterItIsSet()
    {
        var formations = new List<NavalOrderOfBattleCampaignBehavior.NavalOrderOfBattleFormationData> { new() };

        // The flag passes through unchanged into the published message, and the main party's
        // leader is the hero.
        var saved = Published<NavalOrderOfBattleSaved>(() => new NavalOrderOfBattleCampaignBehavior().SetFormationInfos(formations, true));

        Assert.Equal(new NavalOrderOfBattleSaved(_main.LeaderHero, formations, true), Assert.Single(saved));
    }

    [Fact]
    public void ThePortMenuOffersNoWaitAndAsksToSailAndToRepairInsteadOfDoingIt()
    {
        var behavior = new NavalTransitionCampaignBehavior();
        var ship = Ship(_main.Party, 100, 10);

        // Both menu consequences only publish requests. The assertions below show the party is
        // still in port and the ship still has 10 hit points.
        var leaves = Published<EndSettlementEncounterAttempted>(() => behavior.set_sail_consequence(new MenuCallbackArgs()));
        var repairs = Published<RequestRepairShipsAtPort>(() => behavior.repair_ships_consequence(new MenuCallbackArgs()));

        Assert.False(behavior.wait_here_on_condition(new MenuCallbackArgs()));
        Assert.Equal((_main, SettlementLeaveType.Sea), (Assert.Single(leaves).Party, leaves[0].LeaveType));
        Assert.Equal(new RequestRepairShipsAtPort(_main, _port), Assert.Single(repairs));
        Assert.Same(_port, _main.CurrentSettlement);
        Assert.Equal(10, ship.HitPoints);
    }

    [Fact]
    public void APortScreenConfirmIsPublishedAsARequestWithTheSidesOfItsMode()
    {
        var ship = Ship(_port.Party, 100);
        var other = Party("other");
        // A trade between the port on the left and the main party on the right, buying the port's
        // ship at 100.
        var trade = new PortScreenTradeModeHandler(_port.Party, _main.Party) { ShipsToBuy = new([(ship, 100)]) };
        var fleet = new PortScreenManageOtherFleetModeHandler(other.Party);

        var requests = Published<PortScreenChangesRequested>(() =>
        {
            trade.OnConfirmChanges();
            fleet.OnConfirmChanges();
        });

        Assert.Equal(2, requests.Count);
        Assert.Equal((PortScreenMode.Trade, _main.Party, _port.Party, _main.LeaderHero, _main.ActualClan, _main, ship),
            (requests[0].Mode, requests[0].RightOwner, requests[0].LeftOwner, requests[0].MainHero, requests[0].PlayerClan, requests[0].MainParty, Assert.Single(requests[0].ShipsToBuy)));
        // A fleet-management request carries the other party on the right and no left owner.
        Assert.Equal((PortScreenMode.ManageOtherFleet, other.Party, null), (requests[1].Mode, requests[1].RightOwner, requests[1].LeftOwner));
        // The ship still belongs to the port, so confirming only requested the trade.
        Assert.Same(_port.Party, ship.Owner);
    }

    [Fact]
    public void StashingIsRefusedOnAClientAndLeftToTheGameOnTheServer()
    {
        var handler = new PortScreenManageFleetModeHandler(_main.Party);
        var ship = Ship(_main.Party, 100);

        // On the server the game's own rule decides, and it allows the stash here. On a client,
        // both stash actions are disabled.
        Assert.True(handler.GetCanStashShip(ship).IsEnabled);
        ModInformation.IsServer = false;
        Assert.False(handler.GetCanStashShip(ship).IsEnabled);
        Assert.False(handler.GetCanViewStash().IsEnabled);
    }

    [Fact]
    public void ATradeCostsPurchasesLessSalesPlusRepairsAndPiecesOfTheShipsKeptAndARepairItsDamagedShips()
    {
        // The stale ship belongs to neither side and adds nothing to the cost. Of the fitted
        // entries, only the kept ship's piece is charged, and the (kept, null) entry adds nothing.
        var pricer = new PortTransactionPricer(new ShipCostInterface());
        var bought = Ship(_port.Party, 1000, 80);
        var stale = Ship(Party("elsewhere").Party, 1000);
        var sold = Ship(_main.Party, 400);
        var kept = Ship(_main.Party, 300, 50);
        var piece = new ShipUpgradePiece("sail") { Value = 70 };
        var changes = new PortScreenChanges(_main.Party, _port.Party, new([bought, stale]), new([sold]), new([bought, sold, kept]),
            new([(kept, piece), (sold, piece), (kept, null)]));

        // 800 bought, 400 sold at half, 200 + 150 repaired, 70 fitted.
        Assert.Equal(800 - 200 + 350 + 70, pricer.GetTradeCost(changes));
        // The repair cost counts only the main party's damaged ships. The kept ship has value 300
        // and 50 of 100 hit points, so it costs 150. The sold ship is undamaged and adds nothing.
        Assert.Equal(150, pricer.GetRepairCost(_main.Party));
    }

    [Fact]
    public void TheWireMessageComesBackAsItWasSentWithEmptyListsAsNull()
    {
        // Handles 7 and 9 and three string ids come first, then the lists. The second list is sent
        // empty to show that it arrives as null.
        var sent = new NetworkPortScreenChangesRequested(PortScreenMode.ManageOtherFleet, 7, 9, "hero", "clan", "party",
            new([1, 2]), new(), new([3]), new([new ShipRenameData(1, "Gull")]), new([new ShipUpgradePieceData(2, "sail")]),
            new([new ShipFigureheadData(3, "swan")]), new([4]));
        var stream = new MemoryStream();
        // The message goes through a protobuf-net round trip in memory.
        Serializer.Serialize(stream, sent);
        stream.Position = 0;

        var received = Serializer.Deserialize<NetworkPortScreenChangesRequested>(stream);

        Assert.Equal((sent.Mode, sent.RightOwnerHandle, sent.LeftOwnerHandle, sent.MainHeroId, sent.PlayerClanId, sent.MainPartyId),
            (received.Mode, received.RightOwnerHandle, received.LeftOwnerHandle, received.MainHeroId, received.PlayerClanId, received.MainPartyId));
        Assert.Equal([1u, 2u], received.PackedShipsToBuy);
        Assert.Null(received.PackedShipsToSell);
        Assert.Equal([3u], received.PackedShipsToRepair);
        Assert.Equal([4u], received.PackedShipsToSend);
        // Lists of records are compared as whole sequences, so both their order and their contents
        // must survive the round trip.
        Assert.Equal(sent.PackedShipsToRename, received.PackedShipsToRename);
        Assert.Equal(sent.PackedSelectedShipPieces, received.PackedSelectedShipPieces);
        Assert.Equal(sent.PackedSelectedFigureheads, received.PackedSelectedFigureheads);
    }
}
