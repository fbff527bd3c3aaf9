/*
 * Exercises the server tools module in process. The static load copies the shipped default
 * settings into a temporary data folder, loads the coop module and then this one, and creates one
 * campaign. Tests reach the module three ways: through console commands via
 * CommandLineFunctionality, through game and coop handlers whose patched behaviour they check, and
 * through application ticks that reread the settings. Settings rewrites the file and clears both
 * rule classes' last-check stamps, so the next tick or command sees the edit at once. All tests
 * share one campaign and one server, so each registers objects of its own under ids with a prefix
 * per test.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Common.Messaging;
using Common.Network;
using Coop.Core.Server;
using Evrilin.ServerRules;
using GameInterface.Services.Chat.Messages;
using GameInterface.Services.Clans.Handlers;
using GameInterface.Services.MapEvents.PlayerPartyInteractions;
using GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages;
using GameInterface.Services.MobileParties.Handlers;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using GameInterface.Services.Players.Data;
using GameInterface.Services.TroopRosters.Interfaces;
using GameInterface.Services.TroopRosters.Messages;
using GarreVan;
using LiteNetLib;
using LorbeLia;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static StagedEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evrilin.Tests;

/// <summary>
/// The module loaded once, as the engine loads it on a dedicated server after the coop module, with
/// the settings file that the launcher seeds from the shipped default, the coop framework's server
/// and one campaign; each test uses objects and players of its own and writes the settings it needs.
/// </summary>
public class ToolsTests
{
    /// <summary>
    /// A fresh temporary folder, handed to the module through the data-directory variable during
    /// the load.
    /// </summary>
    private static readonly string Data = Directory.CreateTempSubdirectory("evrilin-").FullName;
    private static readonly string SettingsFile = Path.Combine(Data, ClanCapSettings.FileName);
    /// <summary>
    /// One coop server supplies the object manager, the player list, and the network whose sent
    /// messages the tests inspect.
    /// </summary>
    private static readonly CoopServer Server = new CoopServer();
    private static readonly ObjectManager Objects = Server.Objects;
    private static readonly PlayerManager Players = Server.Players;
    private static readonly ServerNetwork Network = Server.Network;
    private static readonly MBSubModuleBase Module = new ToolsSubModule();
    /// <summary>
    /// Counts Settings calls, so that each edit gets a write time one minute later than the edit
    /// before it.
    /// </summary>
    private static int _edits;
    /// <summary>
    /// Data, the server and Module are already set here, since static fields initialise in order.
    /// The variable and the settings file must exist before the load callbacks run, and the coop
    /// module loads before this one, as it does on the server.
    /// </summary>
    private static readonly string LoadLog = Logged(() =>
    {
        Environment.SetEnvironmentVariable(ClanCapSettings.ServerDataDirVariable, Data);
        File.Copy(Path.Combine(Root, "008_Evrilin", "evrilin-server-tools.default.json"), SettingsFile);
        GameNetwork.IsDedicatedServer = true;
        ((MBSubModuleBase)new Coop.Core.SubModule()).OnSubModuleLoad();
        Module.OnSubModuleLoad();
        Module.OnBeforeInitialModuleScreenSetAsRoot();
        Game.CreateGame(new Campaign(CampaignGameMode.Campaign, null));
    });

    private static string Call(string line)
    {
        // The first word is the command name. The rest of the line, leading space included, is
        // passed as the arguments. found must be true, or the test fails naming the command.
        var name = line.Split(' ')[0];
        var reply = CommandLineFunctionality.CallFunction(name, line[name.Length..], out var found);
        Assert.True(found, name);
        return reply;
    }

    // The list that a command wrote to its file.
    private static string Listed(string reply, string name)
    {
        // A file reply has the form EVRILIN_FILE|name|path; the third field is the path of the
        // written list, which is read back whole.
        Assert.StartsWith("EVRILIN_FILE|" + name + "|", reply);
        return File.ReadAllText(reply.Split('|')[2]);
    }

    // An edit of the settings file, seen at the next look however soon it comes.
    private static void Settings(string json)
    {
        File.WriteAllText(SettingsFile, json);
        // Each edit's write time moves one more minute ahead, so two edits made within the same
        // second still differ.
        File.SetLastWriteTimeUtc(SettingsFile, DateTime.UtcNow.AddMinutes(++_edits));
        // Setting each rules class's private _checkedAt to int.MinValue makes the next look treat
        // the last check as long past.
        foreach (var rules in new[] { typeof(LorbeLia.ServerRules), typeof(ClanCap) })
            rules.GetField("_checkedAt", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, int.MinValue);
    }

    /// <summary>
    /// One application tick with the given frame time; returns only what was logged during it.
    /// </summary>
    private static string Tick(float dt) => Logged(() => Module.OnApplicationTick(dt));

    // An object of the test's own, which the campaign did not hold when the framework learnt its objects.
    private static T Add<T>(T obj) where T : MBObjectBase
    {
        // Registered with the coop object manager under its string id as well as with the game's
        // object manager, so both the coop handlers and the commands can find it by id.
        Objects.AddExisting(obj.StringId, obj);
        return MBObjectManager.Instance.RegisterObject(obj);
    }

    private static TextObject T(string text) => new TextObject(text);

    private static Hero Lord(string id, Clan clan = null)
    {
        // The character's id is id_character while the hero keeps id itself, which is why the
        // commands are called with, and reply with, the hero id.
        var hero = Add(new Hero(id, Add(new CharacterObject(id + "_character") { Name = T(id), Occupation = Occupation.Lord })) { Clan = clan });
        hero.SetName(T(id), T(id));
        return hero;
    }

    private static MobileParty Party(string id, Hero leader)
    {
        // The party takes its leader's clan. The leader is put on the member roster and also set
        // as the hero's party.
        var party = Add(new MobileParty(id) { Name = T(id), LeaderHero = leader, ActualClan = leader.Clan });
        party.MemberRoster.AddToCounts(leader.CharacterObject, 1);
        leader.PartyBelongedTo = party;
        return party;
    }

    private static (Kingdom, Clan) Realm(string id)
    {
        // A kingdom plus a clan named id_clan inside it, made its ruling clan; the clan has no
        // leader.
        var kingdom = Add(new Kingdom(id) { Name = T(id) });
        var clan = Add(new Clan(id + "_clan") { Name = T(id + " clan"), Kingdom = kingdom });
        kingdom.RulingClan = clan;
        return (kingdom, clan);
    }

    private static NetPeer Connect(Player player)
    {
        // A NetPeer made without running any constructor. It serves only as a key, which the
        // player list and Sent compare by reference.
        var peer = (NetPeer)RuntimeHelpers.GetUninitializedObject(typeof(NetPeer));
        Players.AddPlayer(peer, player);
        return peer;
    }

    /// <summary>
    /// Messages the network sent to this peer, in the order sent, filtered to type T.
    /// </summary>
    private static List<T> Sent<T>(NetPeer peer) =>
        Network.SentTo.Where(sent => ReferenceEquals(sent.Peer, peer)).Select(sent => sent.Message).OfType<T>().ToList();

    /// <summary>
    /// Text of the last chat message sent to the peer; Last throws if none was sent.
    /// </summary>
    private static string Told(NetPeer peer) => Sent<NetworkChatMessage>(peer).Last().Message;

    // A party of a player's lord for each of two kingdoms at war.
    private static (MobileParty, NetPeer, MobileParty, NetPeer) Duel(string id)
    {
        // Two realms declared at war, each with a lord's party and a connected player whose
        // controller id is the lord's id. Returns the north party and its peer, then the south
        // party and its peer.
        var (north, northClan) = Realm(id + "_north");
        var (south, southClan) = Realm(id + "_south");
        FactionManager.DeclareWar(north, south);
        var attacker = Party(id + "_att_party", Lord(id + "_att", northClan));
        var defender = Party(id + "_def_party", Lord(id + "_def", southClan));
        return (attacker, Connect(new Player(id + "_att") { ControllerId = id + "_att" }), defender, Connect(new Player(id + "_def") { ControllerId = id + "_def" }));
    }

    [Fact]
    public void TheModuleRegistersItsCommandsPatchesTheGameAndCoopAndStartsTheSettingsSync()
    {
        // The load must have registered the commands, logged each hook it watches, and logged none
        // of the failure phrases matched below.
        Assert.True(CommandLineFunctionality.HasFunctionForCommand("evrilin.clancap"));
        Assert.Contains("[LorbeLia] Max clans per kingdom: no limit. Watching VassalServiceHandler.ApplyVassalage, MercenaryServiceHandler.ApplyMercenaryService, "
            + "PlayerPartyInteractionOutcomeHandler.ApplyVassalage, PlayerPartyInteractionOutcomeHandler.ApplyMercenaryJoin, LordBarterHandler.CanAuthorizeKind.", LoadLog);
        Assert.Contains("[LorbeLia] Server rules: the coop.unstuck hook resolved", LoadLog);
        Assert.Contains("[LorbeLia] PvP rules: the hooks resolved (block leaving, response timer).", LoadLog);
        Assert.Contains("[LorbeLia] Player kingdom protection: the hooks resolved (ConsiderWar, GetRandomWarDecision, ApplyByKingdomDecision).", LoadLog);
        Assert.DoesNotMatch("are off|disabled|did not resolve|could not", LoadLog);
        // The sync is expected to run for the folder two levels above the test binaries'
        // directory.
        Assert.Contains("[LorbeLia] ServerSync started for " + Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..")) + ".", LoadLog);
        Assert.True(ToolsSubModule.SettingsSync.Running);
    }

    [Fact]
    public void TheSettingsFileIsParsedAndReloadedWhenItChanges()
    {
        var shipped = File.ReadAllText(Path.Combine(Root, "008_Evrilin", "evrilin-server-tools.default.json"));
        // The shipped default file must parse to the same descriptions as each settings class's
        // built-in values, so changing one without the other fails here.
        Assert.Equal(ServerRulesSettings.Defaults.Describe(), ServerRulesSettings.Parse(shipped).Describe());
        Assert.Equal(ClanCapSettings.Off.Describe(), ClanCapSettings.Parse(shipped).Describe());
        Assert.Equal(PvpRulesSettings.Off.Describe(), PvpRulesSettings.Parse(shipped).Describe());

        // Keys match regardless of case, and a number or boolean may come as a string. The cap
        // asked for, 900, comes back as 500.
        var capped = ClanCapSettings.Parse("{\"MaxClansPerKingdom\": \"900\", \"countMercenaries\": \"TRUE\"}");
        Assert.Equal((500, true), (capped.MaxClans, capped.CountMercenaries));
        // Values that are not understood fall back: "sometimes" leaves unstuck allowed, and the
        // number 3 leaves kingdom protection to coop's own option.
        Assert.Equal("unstuck allowed, offline XP freeze off, player kingdom protection left to Coop's own option",
            ServerRulesSettings.Parse("{\"unstuck\": \"sometimes\", \"freezeOfflineXp\": \"false\", \"kingdomProtection\": 3}").Describe());
        // A comment and a trailing comma are accepted. The string "true" leaves block leaving off,
        // while the boolean true turns the timer on, and 5 seconds is raised to 10.
        Assert.Equal("PvP block leaving off, PvP response timer 10 seconds",
            PvpRulesSettings.Parse("{ // hand edited\n \"pvpBlockLeave\": \"true\", \"pvpResponseTimer\": true, \"pvpResponseSeconds\": 5, }").Describe());
        // Text cut off before its closing brace is read as everything off.
        Assert.Equal(PvpRulesSettings.Off.Describe(), PvpRulesSettings.Parse("{\"pvpResponseTimer\": true").Describe());

        // Changes every rule at once. One tick must log each new value, and the clancap command
        // then reports the new cap.
        Settings("{\"maxClansPerKingdom\": 3, \"countMercenaries\": true, \"unstuck\": \"hostOnly\", \"freezeOfflineXp\": false, \"kingdomProtection\": \"always\","
            + " \"pvpBlockLeave\": true, \"pvpResponseTimer\": true, \"pvpResponseSeconds\": 45}");
        var reply = "";
        var log = Tick(2f) + Logged(() => reply = Call("evrilin.clancap"));

        Assert.Contains("[LorbeLia] Server rules: unstuck hostOnly, offline XP freeze off, player kingdom protection always.", log);
        Assert.Contains("[LorbeLia] PvP rules: PvP block leaving on, PvP response timer 45 seconds.", log);
        Assert.Contains("[LorbeLia] Max clans per kingdom: max 3 clans per kingdom, mercenaries count.", log);
        // The reply opens with the cap, 3, and with counted mercenaries as 1, followed by the
        // settings path.
        Assert.StartsWith("CLANCAP|3|1|" + SettingsFile + "|1\n", reply);
    }

    [Fact]
    public void TheHeroCommandsChangeGoldClanHealthAndAgeWithinTheirBounds()
    {
        var clan = Add(new Clan("hc_clan"));
        var hero = Lord("hc_hero", clan);

        // Each change command replies EVRILIN_SET with the old and new values, or EVRILIN_ERROR
        // naming the bound it broke.
        Assert.Equal("CALVALIX v1", Call("evrilin.ping"));
        Assert.Equal("EVRILIN_ERROR hero 'nobody' not found.", Call("evrilin.gold nobody 5"));
        Assert.Equal("EVRILIN_SET hero=hc_hero what=gold old=0 new=250", Call("evrilin.gold hc_hero 250"));
        // A change that would go below zero stops at zero: 250 - 1000 gives 0.
        Assert.Equal("EVRILIN_SET hero=hc_hero what=gold old=250 new=0", Call("evrilin.gold hc_hero -1000"));
        Assert.Equal("EVRILIN_ERROR amount must be between -10000000 and 10000000, not 0", Call("evrilin.gold hc_hero 0"));
        // set_gold sets an absolute amount, where gold adds a change.
        Assert.Equal("EVRILIN_SET hero=hc_hero what=gold old=0 new=75", Call("evrilin.set_gold hc_hero 75"));
        Assert.Equal("EVRILIN_ERROR gold must be between 0 and 10000000", Call("evrilin.set_gold hc_hero -1"));
        Assert.Equal(75, hero.Gold);
        Assert.Equal("EVRILIN_SET hero=hc_hero what=influence old=0 new=30", Call("evrilin.influence hc_hero 30"));
        Assert.StartsWith("EVRILIN_ERROR amount must be between -10000", Call("evrilin.influence hc_hero 20000"));
        Assert.Equal(30f, clan.Influence);
        Assert.Equal("EVRILIN_SET hero=hc_hero what=renown old=0 new=500", Call("evrilin.renown hc_hero 500"));
        Assert.StartsWith("EVRILIN_ERROR amount must be between -100000", Call("evrilin.renown hc_hero 0"));
        // 500 renown puts the clan at tier 2. Setting the tier to 1 then leaves the clan with 449
        // renown.
        Assert.Equal(2, clan.Tier);
        Assert.Equal("EVRILIN_SET hero=hc_hero what=clan_tier old=2 new=1", Call("evrilin.clan_tier hc_hero 1"));
        Assert.Equal("EVRILIN_ERROR tier must be between 0 and 6", Call("evrilin.clan_tier hc_hero 7"));
        Assert.Equal((449f, 1), (clan.Renown, clan.Tier));
        Assert.Equal("EVRILIN_SET hero=hc_hero what=health old=100 new=40", Call("evrilin.health hc_hero 40"));
        // Zero hit points are refused.
        Assert.StartsWith("EVRILIN_ERROR hit points", Call("evrilin.health hc_hero 0"));
        Assert.Equal(40, hero.HitPoints);
        // Age starts at 0 and is set to 30; values outside 18 to 90 are refused.
        Assert.Equal("EVRILIN_SET hero=hc_hero what=age old=0 new=30", Call("evrilin.age hc_hero 30"));
        Assert.Equal("EVRILIN_ERROR age must be between 18 and 90", Call("evrilin.age hc_hero 17"));
        Assert.Equal(30, (int)hero.Age);
    }

    [Fact]
    public void TheDevelopmentCommandsChangeSkillsFocusAttributesAndUnspentPoints()
    {
        var vigor = Add(new CharacterAttribute("dc_vigor") { Name = T("Vigor") });
        var blade = Add(new SkillObject("dc_blade") { Name = T("Blade"), Attributes = [vigor] });
        var hero = Lord("dc_hero");

        Assert.Equal("EVRILIN_SET hero=dc_hero what=skill:dc_blade old=0 new=20", Call("evrilin.skill dc_hero dc_blade 20"));
        // Skill ids match regardless of case; -5 takes the skill from 20 down to 15.
        Assert.Equal("EVRILIN_SET hero=dc_hero what=skill:dc_blade old=20 new=15", Call("evrilin.skill dc_hero DC_BLADE -5"));
        Assert.Equal("EVRILIN_ERROR count must be between -330 and 330, not 0", Call("evrilin.skill dc_hero dc_blade 331"));
        // Asking for 9 focus leaves 5.
        Assert.Equal("EVRILIN_SET hero=dc_hero what=focus:dc_blade old=0 new=5", Call("evrilin.focus dc_hero dc_blade 9"));
        Assert.Equal("EVRILIN_ERROR count must be between -10 and 10, not 0", Call("evrilin.focus dc_hero dc_blade 11"));
        // 100 skill xp raises the skill from 15 to 16.
        Assert.Equal("EVRILIN_SET hero=dc_hero what=skill_xp:dc_blade old=15 new=16", Call("evrilin.skill_xp dc_hero dc_blade 100"));
        Assert.Equal("EVRILIN_ERROR xp must be between 1 and 1000000", Call("evrilin.skill_xp dc_hero dc_blade 0"));
        Assert.Equal(16, hero.GetSkillValue(blade));
        Assert.Equal("EVRILIN_SET hero=dc_hero what=attribute:dc_vigor old=0 new=4", Call("evrilin.attribute dc_hero dc_vigor 4"));
        Assert.Equal("EVRILIN_ERROR count must be between -10 and 10, not 0", Call("evrilin.attribute dc_hero dc_vigor 0"));
        Assert.Equal(4, hero.GetAttributeValue(vigor));
        Assert.Equal("EVRILIN_SET hero=dc_hero what=unspent:focus old=0 new=5", Call("evrilin.unspent dc_hero focus 5"));
        // Unspent points stop at zero: 0 - 3 gives 0.
        Assert.Equal("EVRILIN_SET hero=dc_hero what=unspent:attribute old=0 new=0", Call("evrilin.unspent dc_hero attribute -3"));
        Assert.Equal("EVRILIN_ERROR kind must be attribute or focus", Call("evrilin.unspent dc_hero talent 1"));

        // The skills listing opens with a DEV line, then has one ATTR line per attribute and one
        // SKILL line per skill, carrying the id, name and current value.
        var skills = Call("evrilin.skills dc_hero");
        Assert.StartsWith("DEV|0|100|0|5\n", skills);
        Assert.Contains("\nATTR|dc_vigor|Vigor|4\n", skills);
        Assert.Contains("\nSKILL|dc_blade|Blade|16|5|290|dc_vigor\n", skills);
    }

    [Fact]
    public void TheTroopAndItemCommandsChangeThePartysRosters()
    {
        var hero = Lord("ti_hero");
        var party = Party("ti_party", hero);
        var troop = Add(new CharacterObject("ti_troop") { Name = T("Recruit"), Occupation = Occupation.Soldier, Tier = 1 });
        var sword = Add(new ItemObject("ti_sword") { Name = T("Sword"), Value = 40 });

        Assert.Equal("EVRILIN_SET hero=ti_hero what=troop:ti_troop old=0 new=5", Call("evrilin.troops ti_hero ti_troop 5"));
        Assert.Equal("EVRILIN_ERROR count must be between -1000 and 1000, not 0", Call("evrilin.troops ti_hero ti_troop 0"));
        // Three of the troop are marked wounded without adding men. Taking two away then leaves
        // three, with the one wounded that heal_troops reports and clears.
        party.MemberRoster.AddToCounts(troop, 0, 3);
        Assert.Equal("EVRILIN_SET hero=ti_hero what=troop:ti_troop old=5 new=3", Call("evrilin.troops ti_hero ti_troop -2"));
        var roster = Call("evrilin.roster ti_hero");
        Assert.StartsWith("PARTY|ti_party|3|1\n", roster);
        Assert.Contains("\nTROOP|members|ti_troop|Recruit|3|1|0|0|1|\n", roster);
        Assert.Equal("EVRILIN_SET hero=ti_hero what=wounded old=1 new=0", Call("evrilin.heal_troops ti_hero"));
        Assert.Equal("EVRILIN_SET hero=ti_hero what=troop_xp old=0 new=10", Call("evrilin.troop_xp ti_hero 10"));
        Assert.Equal("EVRILIN_ERROR xp must be between 1 and 1000000", Call("evrilin.troop_xp ti_hero 0"));
        Assert.Equal((3, 0, 10), (party.MemberRoster.GetTroopCount(troop), party.MemberRoster.TotalWounded, party.MemberRoster.GetElementXp(troop)));

        party.ItemRoster.AddToCounts(sword, 3);
        // Listings end with an EVRILIN_END line.
        Assert.Equal("INV|ti_sword|Sword|3|40\nEVRILIN_END", Call("evrilin.inventory ti_hero"));
        Assert.Equal("EVRILIN_SET hero=ti_hero what=item:ti_sword old=3 new=5", Call("evrilin.give_item ti_hero ti_sword 2"));
        Assert.Equal("EVRILIN_ERROR count must be between 1 and 10000", Call("evrilin.give_item ti_hero ti_sword 0"));
        // Taking more than the party holds empties the stack: 5 - 9 gives 0.
        Assert.Equal("EVRILIN_SET hero=ti_hero what=item:ti_sword old=5 new=0", Call("evrilin.take_item ti_hero ti_sword 9"));
        Assert.Equal(0, party.ItemRoster.Count);
        hero.BattleEquipment = new Equipment { [(int)EquipmentIndex.Weapon0] = new EquipmentElement(sword) };
        Assert.Equal("EQ|battle|Weapon0|ti_sword|Sword|40\nEVRILIN_END", Call("evrilin.equipment ti_hero"));
    }

    /// <summary>
    /// A 32 by 32 map whose face index is 0 left of x 16 and 1 from there on, so the terrain
    /// listing has two known halves.
    /// </summary>
    private sealed class Scene : MapScene
    {
        public override Vec2 GetTerrainSize() => new Vec2(32f, 32f);

        public override PathFaceRecord GetFaceIndex(ref CampaignVec2 position) => new PathFaceRecord(0, position.X < 16f ? 0 : 1);
    }

    [Fact]
    public void TheListingCommandsDescribeTheHeroesTheWorldAndTheMap()
    {
        var (kingdom, clan) = Realm("ls_realm");
        kingdom.Color = 0xFF336699;
        var hero = clan.Leader = Lord("ls_hero", clan);
        var town = new Settlement("ls_town") { Name = T("Burg"), OwnerClan = clan };
        town.Town = new Town(town);
        Party("ls_party", hero).Position = new CampaignVec2(new Vec2(3f, 4f), true);
        Add(new CharacterObject("ls_troop") { Name = T("Spearman"), Occupation = Occupation.Soldier, Tier = 2 });
        Add(new ItemObject("ls_spear") { Name = T("Spear"), Value = 12 });

        // The search text ls_her finds ls_hero from part of its id.
        Assert.Equal("H|ls_hero|ls_hero|ls_realm_clan|ls_realm clan|ls_realm|0|100|100|0|ls_party||0\nEVRILIN_END", Call("evrilin.heroes ls_her"));
        Assert.StartsWith("HERO|ls_hero|ls_hero|0|0|100|100|0|0|0|0|0|0|ls_realm_clan|", Call("evrilin.hero ls_hero"));
        // The world, map, item and troop-type listings are written to files; Listed checks the
        // reply and reads the file back.
        var world = Listed(Call("evrilin.world"), "world");
        Assert.Contains("KINGDOM|ls_realm|ls_realm|||ls_hero|ls_hero|", world);
        Assert.Contains("CLAN|ls_realm_clan|ls_realm clan|||ls_realm|ls_realm|ls_hero|ls_hero|0|0|0|0|0|", world);
        Assert.Contains("LORD|ls_hero|ls_hero|ls_realm_clan|ls_realm clan|ls_realm|ls_realm|", world);
        Assert.Contains("SETTLEMENT|ls_town|Burg|town|||ls_realm_clan|ls_realm clan|ls_realm|ls_realm|", world);
        Assert.Contains("TROOP|ls_troop|Spearman|||2|", world);
        var map = Listed(Call("evrilin.map"), "map");
        // The kingdom colour comes back as the hex digits FF336699.
        Assert.Contains("MAPKINGDOM|ls_realm|ls_realm|FF336699|00000000", map);
        Assert.Contains("MAPSETTLEMENT|ls_town|Burg|town|0|0|ls_realm_clan|ls_realm clan|ls_realm|FF336699||0", map);
        Assert.Contains("MAPPARTY|ls_party|ls_hero|ls_hero|ls_realm_clan|ls_realm clan|ls_realm|lord|3|4|1|0|", map);
        Assert.Contains("ITEM|ls_spear|Spear|Invalid|12|0||", Listed(Call("evrilin.items"), "items"));
        Assert.Contains("TT|ls_troop|Spearman|||2|Infantry|0|0", Listed(Call("evrilin.troop_types"), "troop_types"));

        // With no map scene loaded, the terrain command refuses.
        Campaign.Current.MapSceneWrapper = null;
        Assert.Equal("EVRILIN_ERROR the map scene is not loaded.", Call("evrilin.terrain"));
        Campaign.Current.MapSceneWrapper = new Scene();
        // Lists the 32 by 32 scene with an argument of 16.
        var terrain = Listed(Call("evrilin.terrain 16"), "terrain");
        Assert.StartsWith("TERRAIN|0|0|32|32|16|16|0|16|", terrain);
        Assert.Contains("\nTROW|15|a8b8\nEVRILIN_END", terrain);
    }

    [Fact]
    public void AJoinPastTheClanCapIsRefusedInTheGameAndInCoopAndThePlayerIsTold()
    {
        // A cap of two, with mercenaries not counted. The realm already holds its ruling clan and
        // cap_second.
        Settings("{\"maxClansPerKingdom\": 2, \"countMercenaries\": false}");
        var (kingdom, _) = Realm("cap_realm");
        Add(new Clan("cap_second") { Kingdom = kingdom });
        var ai = Add(new Clan("cap_ai") { Name = T("Ai") });
        var joiners = Add(new Clan("cap_joiners") { Name = T("Joiners") });
        joiners.Leader = Lord("cap_lord", joiners);
        var peer = Connect(new Player("cap_lord") { ControllerId = "cap_lord" });
        const string Full = "cap_realm already has 2 clans, the most this server allows (2).";

        var log = Logged(() =>
        {
            // The AI clan's join as a vassal is blocked, yet joining the same kingdom as a
            // mercenary still succeeds, because mercenaries are not counted.
            ChangeKingdomAction.ApplyByJoinToKingdom(ai, kingdom);
            Assert.Null(ai.Kingdom);
            ChangeKingdomAction.ApplyByJoinFactionAsMercenary(ai, kingdom);
            // The coop vassal handler refuses the player's clan, and the player gets one direct
            // chat message, sent as Server, giving the reason.
            Assert.False(new VassalServiceHandler(Objects, Players, Network).ApplyVassalage("cap_joiners", "cap_lord", "cap_realm"));
        });

        Assert.Same(kingdom, ai.Kingdom);
        Assert.Null(joiners.Kingdom);
        Assert.Contains("[LorbeLia] Blocked Ai (cap_ai) joining cap_realm (cap_realm) as a vassal: " + Full, log);
        var told = Sent<NetworkChatMessage>(peer).Single();
        Assert.Equal((ChatChannel.Direct, "Server", "cap_lord", Full), (told.Channel, told.SenderName, told.ReceiverId, told.Message));
        // Given a clan and a kingdom, clancap adds a KINGDOM line and a TRY line with the reason
        // that join would be refused.
        var reply = Call("evrilin.clancap cap_joiners cap_realm");
        Assert.Contains("\nKINGDOM|cap_realm|cap_realm|2|3|1|1\n", reply);
        Assert.Contains("\nTRY|cap_joiners|cap_realm|" + Full + "|-1000000|-1000000\n", reply);
    }

    [Fact]
    public void AnOfflinePlayersHeroGainsNoSkillXp()
    {
        // Empty settings leave the offline XP freeze on.
        Settings("{}");
        var skill = Add(new SkillObject("ox_skill"));
        var online = Lord("ox_online");
        var offline = Lord("ox_offline");
        Connect(new Player("ox_online") { ControllerId = "ox_online" });
        // The offline player connects and is then removed again.
        Players.RemovePlayer(Connect(new Player("ox_offline") { ControllerId = "ox_offline" }));

        // A tick first, so the module reads the new settings before XP is given.
        Tick(2f);
        online.HeroDeveloper.AddSkillXp(skill, 1000f);
        offline.HeroDeveloper.AddSkillXp(skill, 1000f);

        Assert.Equal((10, 0), (online.GetSkillValue(skill), offline.GetSkillValue(skill)));
        // The next tick reports the one skipped gain.
        Assert.Contains("[LorbeLia] Offline XP freeze: skipped 1 skill XP gain(s)", Tick(2f));
    }

    [Fact]
    public void UnstuckIsRefusedByTheModeInAFightAndDuringTheCooldown()
    {
        var hero = Lord("us_hero");
        var party = Party("us_party", hero);
        // The party sits 10 units from the town gate; a successful unstuck moves it to the gate,
        // at x 5010.
        var far = party.Position = new CampaignVec2(new Vec2(5000f, 5000f), true);
        new Settlement("us_town").GatePosition = new CampaignVec2(new Vec2(5010f, 5000f), true);
        var player = new Player("us_hero") { ControllerId = "us_hero", MobilePartyId = "us_party" };
        var peer = Connect(player);
        var handler = new PlayerUnstuckHandler(Objects, Players, Network);

        Settings("{\"unstuck\": \"hostOnly\"}");
        handler.ApplyServerUnstuck(player);
        Assert.Equal(("Unstuck is only for the host on this server. Ask the host if you are stuck.", 5000f), (Told(peer), party.Position.X));
        Settings("{\"unstuck\": \"notInFights\"}");
        // Puts the party into a battle, so the notInFights mode refuses.
        party.Party.MapEventSide = new MapEvent(MapEvent.BattleTypes.FieldBattle).AttackerSide;
        handler.ApplyServerUnstuck(player);
        Assert.Equal(("You can't use unstuck while in a fight.", 5000f), (Told(peer), party.Position.X));
        party.Party.MapEventSide = null;
        handler.ApplyServerUnstuck(player);
        Assert.Equal(5010f, party.Position.X);
        // After one success the party is moved back. A second request within the cooldown is
        // refused with 5 minutes left.
        party.Position = far;
        handler.ApplyServerUnstuck(player);
        Assert.Equal(("You can use unstuck again in 5 minutes.", 5000f), (Told(peer), party.Position.X));
    }

    [Fact]
    public void AnAiWarOnAPlayersKingdomIsBlockedInModeAlways()
    {
        Settings("{\"kingdomProtection\": \"always\"}");
        var (players, playersClan) = Realm("kp_players");
        var (ai, aiClan) = Realm("kp_ai");
        var (other, _) = Realm("kp_other");
        // kp_king is a lord of the players' realm whose player is connected, so kp_players counts
        // as a player kingdom.
        Lord("kp_king", playersClan);
        Connect(new Player("kp_king") { ControllerId = "kp_king" });
        var behavior = new KingdomDecisionProposalBehavior();

        Tick(2f);
        var log = Logged(() =>
        {
            // The war proposal and the decided war against the player realm are both stopped; only
            // the war on the other AI realm goes through.
            Assert.False(behavior.ConsiderWar(aiClan, ai, players));
            DeclareWarAction.ApplyByKingdomDecision(ai, players);
            DeclareWarAction.ApplyByKingdomDecision(ai, other);
        });

        Assert.Empty(ai.UnresolvedDecisions);
        Assert.Equal((false, true), (ai.IsAtWarWith(players), ai.IsAtWarWith(other)));
        Assert.Contains("[LorbeLia] Player kingdom protection: kept kp_ai from declaring war on kp_players, a player kingdom.", log);
        // In offlineOnly mode the war is considered again while the king's player is online.
        Settings("{\"kingdomProtection\": \"offlineOnly\"}");
        Assert.True(behavior.ConsiderWar(aiClan, ai, players));
    }

    [Fact]
    public void LeaveIsTakenFromAPlayerCaughtByAnEnemyPlayerAndGivenBackWhenTheRuleIsOff()
    {
        Settings("{\"pvpBlockLeave\": true}");
        // The north party starts a hostile demand on the south player, who is the caught side.
        var (_, attacker, _, caught) = Duel("pl");
        var handler = new PlayerPartyInteractionHandler(Objects, Players, Network);
        PlayerPartyInteractionSession session = null;

        // With block leaving on, the caught player is offered only Accept and is told why. A Leave
        // response then ends nothing.
        Assert.True(handler.TryStartSession("attack", new NetworkPlayerPartyInteractionRequested("pl_att_party", "pl_def_party", PlayerPartyInteractionProposal.HostileDemand), 30f, s => session = s));
        Assert.Equal(["Accept"], Sent<NetworkPlayerPartyInteractionState>(caught).Last().Options);
        Assert.Equal("The host turned off leaving when you're caught by a player at war. If the other player does nothing for 30 seconds, you go free.", Told(caught));
        handler.HandleResponderOption(session, "Leave");
        Assert.Empty(Sent<NetworkPlayerPartyInteractionEnded>(caught));

        // Turning the rule off and ticking sends Accept and Leave again in the same session. Leave
        // then ends it, and the starting player gets the outcome Left.
        Settings("{\"pvpBlockLeave\": false}");
        var log = Tick(1f);
        Assert.Equal(["Accept", "Leave"], Sent<NetworkPlayerPartyInteractionState>(caught).Last().Options);
        Assert.Contains("[LorbeLia] PvP rules: block leaving is off, so pl_def has Leave again.", log);
        handler.HandleResponderOption(session, "Leave");
        Assert.Equal(PlayerPartyInteractionOutcome.Left, Sent<NetworkPlayerPartyInteractionEnded>(attacker).Single().Outcome);
    }

    [Fact]
    public void TheResponseTimerEndsASessionThatNobodyAnswersWithTheBattleAndTakesTheCountdownDown()
    {
        Settings("{\"pvpResponseTimer\": true, \"pvpResponseSeconds\": 10}");
        var (attackers, attacker, defenders, caught) = Duel("rt");
        var handler = new PlayerPartyInteractionHandler(Objects, Players, Network);
        PlayerPartyInteractionSession session = null;
        handler.TryStartSession("attack", new NetworkPlayerPartyInteractionRequested("rt_att_party", "rt_def_party", PlayerPartyInteractionProposal.HostileDemand), 10f, s => session = s);
        // Marks the interaction as shown by the caught player before the ticks run.
        handler.Handle_NetworkPlayerPartyInteractionShown(new MessagePayload<NetworkPlayerPartyInteractionShown>(caught, new NetworkPlayerPartyInteractionShown(session.SessionId)));

        Tick(1f);
        // The first tick sends the caught player one countdown of 9 or 10 seconds.
        Assert.InRange(Sent<PvpCountdownServer.CountdownMessage>(caught).Single().SecondsLeft, 9, 10);
        ((PvpTimers)typeof(PvpRules).GetField("Timers", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Restamp(DateTime.UtcNow.AddSeconds(-10));
        // With the private timers restamped 10 seconds back, this tick finds the time up. It
        // accepts the demand for the caught player, puts both parties into one battle and sends
        // the starting player a countdown of 0.
        var log = Tick(1f);

        Assert.Contains("[LorbeLia] PvP rules: the caught player did nothing for 10 seconds between rt_att and rt_def, so the battle starts.", log);
        Assert.Equal(PlayerPartyInteractionOutcome.HostileDemandAccepted, Sent<NetworkPlayerPartyInteractionEnded>(caught).Single().Outcome);
        Assert.Same(attackers.MapEvent, defenders.MapEvent);
        Assert.NotNull(attackers.MapEvent);
        Assert.Equal(0, Sent<PvpCountdownServer.CountdownMessage>(attacker).Last().SecondsLeft);
    }

    [Fact]
    public void ACustomRecruitIsRewrittenToTheStockTroopForCoopAndRestoredInTheParty()
    {
        var party = Party("mlw_party", Lord("mlw_buyer"));
        var stock = Add(new CharacterObject("mlw_recruit"));
        // A troop id built from the elite root, which the recruit rules treat as a custom troop.
        var custom = Add(new CharacterObject(MlwRecruitRules.EliteRoot + "_mlw"));
        var notable = Lord("mlw_notable");
        notable.VolunteerTypes = [stock];
        // The cart asks the notable's slot 0 for the custom troop.
        TroopInfo[] cart = [new TroopInfo("mlw_notable", custom.StringId, 0)];

        // After recruitment the cart entry is rewritten to the stock troop id for coop, the party
        // holds the custom troop and none of the stock one, and the notable's slot is emptied.
        var log = Logged(() => new TroopRosterInterface(Objects).HandleOnRecruitmentDone("mlw_party", cart));

        Assert.Equal("mlw_recruit", cart[0].CharacterObjectId);
        Assert.Equal((1, 0), (party.MemberRoster.GetTroopCount(custom), party.MemberRoster.GetTroopCount(stock)));
        Assert.Null(notable.VolunteerTypes[0]);
        Assert.Contains("[LorbeLia] My Little Warband recruits: mlw_party got 1 custom troop(s) in place of the normal ones.", log);
    }
}
