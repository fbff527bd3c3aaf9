/*
 * Loads the three modules once in a static initializer, with the dedicated-server flag set and a
 * shared player manager registered, and keeps their console output for the constructor to check
 * before every test. Each test makes its own clans and towns through the object manager and its
 * own connections through NetPeer's non-public constructor. It then drives GarrisonBehavior,
 * IGBridge, the save loader or the party-size model directly, and reads results from the shared
 * settings dictionary and IGBridge.Sent. OwnerRules and PartySizeHandBackRules are checked with
 * plain values. The campaign and the settings are process-wide, so test parallelization is off and
 * every test uses ids of its own.
 */
using System.Net;
using System.Reflection;
using CoopModPatch.Adapters.ImprovedGarrisons;
using Evrilin.IgPartySize;
using GameInterface;
using GameInterface.Services.Players;
using GameInterface.Services.Players.Data;
using ImprovedGarrisons.Models;
using ImprovedGarrisons.SaveSystem;
using ImprovedGarrisons.SaveSystem.SaveWriter;
using LiteNetLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static StagedEngine;
using static ImprovedGarrisonsCoopCompat.OwnerRules;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImprovedGarrisonsCoopCompat.Tests;

/// <summary>
/// Improved Garrisons, its coop adapter and this module loaded once, as the engine loads them on a
/// dedicated server, and one campaign started; each test uses clans and towns of its own.
/// </summary>
public class CompatTests
{
    /// <summary>
    /// Each load hook below runs on all three modules, in this array order, before the next hook
    /// starts.
    /// </summary>
    private static readonly MBSubModuleBase[] Modules = [new ImprovedGarrisons.SubModule(), new CoopModPatch.SubModule(), new SubModule()];
    /// <summary>
    /// The one player manager for the whole run; Peer adds players to it, and it is registered as
    /// IPlayerManager during the load.
    /// </summary>
    private static readonly PlayerManager Players = new PlayerManager();
    /// <summary>
    /// Static fields initialize in text order, so Modules and Players exist before this runs, and
    /// the load happens once per test run.
    /// </summary>
    private static readonly string LoadLog = Logged(() =>
    {
        // Set before any hook, so the modules see a dedicated server from their first call.
        GameNetwork.IsDedicatedServer = true;
        // Registered before the first hook, so anything resolving IPlayerManager while loading
        // gets this shared manager.
        ContainerProvider.Register<IPlayerManager>(Players);
        Array.ForEach(Modules, m => m.OnSubModuleLoad());
        Array.ForEach(Modules, m => m.OnBeforeInitialModuleScreenSetAsRoot());
        // One game for the whole run; tests add objects to it rather than starting new games.
        var game = Game.CreateGame(new Campaign(CampaignGameMode.Campaign, null));
        Array.ForEach(Modules, m => m.OnGameStart(game, null));
    });
    /// <summary>
    /// Only handed to NetPeer's constructor; it is never started here.
    /// </summary>
    private static readonly NetManager Network = new NetManager(new EventBasedNetListener());

    /// <summary>
    /// xUnit builds the class for each test, so every test fails first if the load log lacks the
    /// ready line with all four hooks or the hand-back line.
    /// </summary>
    public CompatTests()
    {
        Assert.Contains("[IGCoopCompat] ready (4 of 4 hooks)", LoadLog);
        Assert.Contains(PartySizeHandBackRules.InstalledLine, LoadLog);
    }

    private static Dictionary<string, string> Settings => GarrisonBehavior.Instance.SettlementSettingsData;

    private static Clan NewClan(string id) => MBObjectManager.Instance.RegisterObject(new Clan(id));

    /// <summary>
    /// Town needs the settlement in its constructor, so it is attached after the settlement is
    /// registered under its id.
    /// </summary>
    private static Settlement NewTown(string id, Clan owner)
    {
        var settlement = MBObjectManager.Instance.RegisterObject(new Settlement(id) { Name = new TextObject(id), OwnerClan = owner });
        settlement.Town = new Town(settlement);
        return settlement;
    }

    private static Hero Lord(string id, Clan clan) => new Hero(id, new CharacterObject(id)) { Clan = clan };

    // A connection, and the player behind it when a clan is given.
    private static NetPeer Peer(Clan? clan, int id)
    {
        var peer = (NetPeer)Activator.CreateInstance(typeof(NetPeer), BindingFlags.NonPublic | BindingFlags.Instance, null,
            [Network, new IPEndPoint(IPAddress.Loopback, 7000 + id), id], null)!;
        // A peer without a clan gets no player, which the bridge answers as a clan it could not
        // find.
        if (clan != null)
            Players.AddPlayer(peer, new Player("hero_" + id) { ClanId = clan.StringId });
        return peer;
    }

    private static IGRequest Request(string kind, string town, string arg) => new IGRequest { Kind = kind, SettlementId = town, StrArg = arg };

    [Fact]
    public void TheSettlementInitOfImprovedGarrisonsIsSkipped()
    {
        // The town exists before the init pass, so the preset value would be touched if that pass
        // ran on it.
        NewTown("init_town", NewClan("init_clan"));
        Settings["init_town"] = "kept";
        GarrisonBehavior.Instance.InitializeSettlements();
        Assert.Equal("kept", Settings["init_town"]);
    }

    [Fact]
    public void AnOwnerChangeDropsTheSettingsOnlyWhenTheClanChanges()
    {
        var (a, b) = (NewClan("owner_a"), NewClan("owner_b"));
        var town = NewTown("owner_town", a);
        Settings["owner_town"] = "kept";
        // Same-clan handover, a2 from a1, so the entry must survive.
        GarrisonBehavior.Instance.onSettlementOwnerChanged(town, false, Lord("owner_a2", a), Lord("owner_a1", a), null,
            ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail.Default);
        Assert.Equal("kept", Settings["owner_town"]);
        // Handover to clan b by siege, so the entry must be removed, not reset.
        GarrisonBehavior.Instance.onSettlementOwnerChanged(town, false, Lord("owner_b1", b), Lord("owner_a2", a), null,
            ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail.BySiege);
        Assert.False(Settings.ContainsKey("owner_town"));
    }

    [Fact]
    public void TheOwnerCheckRefusesOtherClansAndCopiesToAllOnlyToTheClansOwnTowns()
    {
        var (a, b) = (NewClan("check_a"), NewClan("check_b"));
        NewTown("check_home", a);
        NewTown("check_other", a);
        NewTown("check_foreign", b);
        var (owner, stranger, unknown) = (Peer(a, 1), Peer(b, 2), Peer(null, 3));
        var bridge = new IGBridge();

        // A peer of another clan is refused, and the reply goes back to that peer.
        bridge.Execute(Request("Set", "check_home", "theirs"), stranger);
        Assert.Equal((stranger, "IG: only the clan that owns check_home can change its garrison.", 0xFFD32F2Cu), IGBridge.Sent[^1]);
        bridge.Execute(Request("Set", "check_home", "unknown"), unknown);
        Assert.Equal((unknown, "IG: the server could not find your clan, so this action was not run."), (IGBridge.Sent[^1].Peer, IGBridge.Sent[^1].Text));
        // Neither refused request wrote a setting.
        Assert.False(Settings.ContainsKey("check_home"));

        bridge.Execute(Request("Set", "check_home", "mine"), owner);
        // check_foreign belongs to clan b, so the whole copy is refused, check_other included, and
        // the reply still goes to the owner.
        bridge.Execute(Request("CopySpecific", "check_home", "check_other;check_foreign"), owner);
        Assert.Equal(owner, IGBridge.Sent[^1].Peer);
        Assert.False(Settings.ContainsKey("check_other"));

        // Copying to all towns reaches the clan's other town but not clan b's.
        bridge.Execute(Request("CopyAll", "check_home", "towns"), owner);
        Assert.Equal("mine", Settings["check_other"]);
        Assert.False(Settings.ContainsKey("check_foreign"));
    }

    [Fact]
    public void TheAdaptersSettingsAreReappliedAfterASaveLoads()
    {
        var a = NewClan("save_a");
        NewTown("save_town", a);
        // The adapter's value is set first; the file loaded next holds another value for the same
        // town.
        new IGBridge().Execute(Request("Set", "save_town", "restored"), Peer(a, 4));
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "{\"save_town\": \"from the file\"}");
        SaveWriterManager.LoadSaveFile(file);
        File.Delete(file);
        // After the load the adapter's value is back in place of the file's.
        Assert.Equal("restored", Settings["save_town"]);
    }

    /// <summary>
    /// Fixed limits, 300 for any party and 400 for garrisons, so the expected sums can be traced.
    /// </summary>
    private sealed class OtherModsModel : PartySizeLimitModel
    {
        public override ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool isCurrentlyAtSea, bool includeDescriptions = false) => new ExplainedNumber(300f);

        public override ExplainedNumber CalculateGarrisonPartySizeLimit(Settlement settlement, bool includeDescriptions = false) => new ExplainedNumber(400f);
    }

    [Fact]
    public void ImprovedGarrisonsBuildsOnTheModelUnderIt()
    {
        var model = new GarrisonpartySizeLimitModel { BaseModel = new OtherModsModel() };
        var garrison = new MobileParty("size_garrison") { IsGarrison = true };
        var town = NewTown("size_town", NewClan("size_a"));
        // A garrison's member limit is the base 300 plus GarrisonBonus, while the garrison limit
        // passes through as 400.
        Assert.Equal(300f + GarrisonpartySizeLimitModel.GarrisonBonus, model.GetPartyMemberSizeLimit(garrison.Party, false).ResultNumber);
        Assert.Equal(400f, model.CalculateGarrisonPartySizeLimit(town).ResultNumber);

        // Swapping the base model changes the results; the default model is expected to give 100
        // and 200 here.
        model.BaseModel = new DefaultPartySizeLimitModel();
        Assert.Equal(100f + GarrisonpartySizeLimitModel.GarrisonBonus, model.GetPartyMemberSizeLimit(garrison.Party, false).ResultNumber);
        Assert.Equal(200f, model.CalculateGarrisonPartySizeLimit(town).ResultNumber);
    }

    [Fact]
    public void OwnerRulesDropCheckAndPickTargets()
    {
        object a = new object(), b = new object();
        // Settings drop only when the two owners differ, null to a clan included; two nulls or the
        // same object keep them.
        Assert.False(DropsSettings(null, null));
        Assert.False(DropsSettings(a, a));
        Assert.True(DropsSettings(a, b));
        Assert.True(DropsSettings(null, a));

        // Empty segments are dropped, and null gives an empty list.
        Assert.Equal(["x", "y"], SplitIds(";x;;y"));
        Assert.Empty(SplitIds(null));

        // Each id maps to (can be owned, owner): "village" cannot be owned and is skipped, "mine"
        // is a's, any other id is b's, so the first target not owned by a is "theirs", or null
        // when none.
        Func<string, ValueTuple<bool, object>> owners = id => id == "village" ? (false, null) : (true, id == "mine" ? a : b);
        Assert.Equal("theirs", FirstForeignTarget(["village", "mine", "theirs"], owners, a));
        Assert.Null(FirstForeignTarget(["village", "mine"], owners, a));

        (string, bool, object)[] fiefs = [("town1", false, a), ("town2", false, a), ("castle1", true, a), ("town3", false, b)];
        // Only a's fiefs of the asked kind, other than the source: "towns" gives town2, "castles"
        // gives castle1, and town3 is b's.
        Assert.Equal(["town2"], CopyAllTargets(fiefs, "town1", "towns", a));
        Assert.Equal(["castle1"], CopyAllTargets(fiefs, "town1", "castles", a));
    }

    [Fact]
    public void PartySizeIsHandedBackOnlyFromImprovedGarrisonsToAnotherModsModel()
    {
        // Hands back only when the flag is set and the model type under it is named and is neither
        // the default nor Improved Garrisons' own.
        Assert.True(PartySizeHandBackRules.HandsBack(true, "Other.Mod.Model"));
        Assert.False(PartySizeHandBackRules.HandsBack(false, "Other.Mod.Model"));
        Assert.False(PartySizeHandBackRules.HandsBack(true, null));
        Assert.False(PartySizeHandBackRules.HandsBack(true, PartySizeHandBackRules.DefaultModelType));
        Assert.False(PartySizeHandBackRules.HandsBack(true, PartySizeHandBackRules.IgModelType));
    }
}
