/*
 * Drives the rescue module through the game hooks it patches, all in one process. A static load
 * runs the module's load callbacks once, in full mode on a dedicated server. Each test then builds
 * a broken campaign object graph, calls the hooked game method or runs a server tick, and checks
 * both the repaired state and the text logged meanwhile. Tick backdates the module's private
 * first-seen time so that checks waiting on elapsed time run on demand. The assembly-wide setting
 * runs tests one at a time, since they share the game, the environment variable and the module's
 * static fields.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using GameInterface.Services.Heroes.Data;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using Xunit;
using static StagedEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoopSaveRescue.Tests;

/// <summary>
/// The module loaded once, as the engine loads it on a dedicated server, in full mode and with the
/// coop framework's name sync present; each test builds a broken campaign on the stand-ins.
/// </summary>
public class RescueTests
{
    /// <summary>
    /// A single module instance serves every test and every tick, so any state it keeps between
    /// calls carries over from one test to the next.
    /// </summary>
    private static readonly MBSubModuleBase Module = new SubModule();
    /// <summary>
    /// Runs the load sequence once, when the class is first touched, and keeps everything it
    /// logged. Static fields initialise in textual order, so Module already exists here.
    /// </summary>
    private static readonly string LoadLog = Logged(() =>
    {
        // Set before the load callbacks run, so they start in full mode, which NewCampaign and the
        // name test look for in this log.
        Environment.SetEnvironmentVariable(SubModule.ModeVariable, "full");
        // Marks the process as a dedicated server before loading, so the module loads as it does
        // on one.
        GameNetwork.IsDedicatedServer = true;
        // Referencing the name-sync type forces its assembly to load before the module loads, so
        // the name test can expect the no-first-name check in the load log.
        GC.KeepAlive(typeof(HeroChangeNameData));
        Module.OnSubModuleLoad();
        // The second load callback, called after OnSubModuleLoad in the order the engine uses.
        Module.OnBeforeInitialModuleScreenSetAsRoot();
    });

    // A tick of the server, the given seconds after the campaign was first seen.
    private static string Tick(double seconds = 0)
    {
        // Sets the private _campaignSeen time to now minus the given seconds, so the module sees
        // that much time gone since it first saw the campaign; Tick(20.5) backdates it by 20.5
        // seconds. Each call sets it afresh, so a series of ticks must pass growing values.
        typeof(SubModule).GetField("_campaignSeen", BindingFlags.Static | BindingFlags.NonPublic)!
            .SetValue(null, DateTime.UtcNow.AddSeconds(-seconds));
        // One application tick with a fixed 0.015 second frame time; only the text logged during
        // that tick is returned.
        return Logged(() => Module.OnApplicationTick(0.015f));
    }

    /// <summary>
    /// Checks the load log before building anything, so a failed load fails every test here and not
    /// at some later assertion. It then creates a game around a fresh campaign and returns that
    /// campaign.
    /// </summary>
    private static Campaign NewCampaign()
    {
        Assert.Contains("Ready in full mode (14 of 14", LoadLog);
        return (Campaign)Game.CreateGame(new Campaign(CampaignGameMode.Campaign, null)).GameType;
    }

    private static Hero Lord(string id, bool female = false)
    {
        // The id serves as the character's string id and as its name, and the same text is set as
        // both names of the hero.
        var hero = new Hero(id, new CharacterObject(id) { Name = new TextObject(id), IsFemale = female, Occupation = Occupation.Lord });
        hero.SetName(new TextObject(id), new TextObject(id));
        return hero;
    }

    private static MobileParty Party(string id, int men, Hero? leader = null)
    {
        // Men above zero go in as one recruit stack, so Party(id, 0) gives an empty roster, which
        // the timed checks count as an empty side.
        var party = new MobileParty(id) { Name = new TextObject(id), LeaderHero = leader };
        if (men > 0)
            party.MemberRoster.AddToCounts(new CharacterObject("recruit"), men);
        return party;
    }

    private static MapEvent Battle(MobileParty defender, MobileParty attacker, MapEvent.BattleTypes type = MapEvent.BattleTypes.FieldBattle)
    {
        // The first party goes on the defender side and the second on the other side of one new
        // map event.
        var battle = new MapEvent(type);
        defender.Party.MapEventSide = battle.DefenderSide;
        attacker.Party.MapEventSide = battle.AttackerSide;
        return battle;
    }

    private static Kingdom Kingdom(string id, Hero? ruler)
    {
        var kingdom = new Kingdom(id) { Name = new TextObject(id) };
        // A null ruler leaves the kingdom with no ruling clan and no leader, as the diplomacy test
        // needs. Otherwise a clan named id_clan is made, led by the ruler, and set as both the
        // ruler's clan and the ruling clan.
        if (ruler != null)
            kingdom.RulingClan = ruler.Clan = new Clan(id + "_clan") { Leader = ruler, Kingdom = kingdom };
        return kingdom;
    }

    [Fact]
    public void AMenuLeftOpenInTheSaveIsClosedAndTheMainPartyMovedOutOnTheNextTick()
    {
        var campaign = NewCampaign();
        campaign.MainParty = new MobileParty("main") { CurrentSettlement = new Settlement("town") { Name = new TextObject("Town") } };
        // A map state whose saved menu id is town_keep, as if the save had been made with that
        // menu open.
        var state = new MapState { GameMenuId = "town_keep" };

        // Finishing the load logs the closed menu, and the next tick moves the main party out of
        // its settlement; both logs are checked together.
        var log = Logged(state.OnLoadingFinished) + Tick();

        Assert.Null(campaign.CurrentMenuContext);
        Assert.Null(campaign.MainParty.CurrentSettlement);
        Assert.Contains("FIXED: The save had the \"town_keep\" menu open", log);
        Assert.Contains("FIXED: Moved the main party out of Town.", log);
    }

    [Fact]
    public void TheCrimeRatingMenuIsBlockedOnTheServerAndOtherMenusOpen()
    {
        var campaign = NewCampaign();
        // A fortification, so the crime-rating menu applies to the settlement the main party is
        // in.
        campaign.MainParty = new MobileParty("main") { CurrentSettlement = new Settlement("castle") { IsFortification = true } };
        var inits = new List<string>();

        var log = Logged(() =>
        {
            // The outside menu opens. The two later requests for the crime-rating menu, by
            // activate and by switch, must both be refused, leaving castle_outside current. The
            // log must show two blocks and one skipped opening.
            GameMenu.ActivateGameMenu("castle_outside");
            GameMenu.ActivateGameMenu("fortification_crime_rating");
            GameMenu.SwitchToMenu("fortification_crime_rating");
            // Running each menu's init directly shows that the block also covers init callbacks:
            // only castle_guard's callback adds to inits.
            foreach (var id in new[] { "fortification_crime_rating", "castle_guard" })
                new GameMenu(id, () => inits.Add(id)).RunOnInit();
        });

        Assert.Equal("castle_outside", campaign.CurrentMenuContext.GameMenu.StringId);
        Assert.Equal(["castle_guard"], inits);
        Assert.Equal(2, Regex.Matches(log, "Blocked the \"fortification_crime_rating\" menu").Count);
        Assert.Contains("Skipped opening \"fortification_crime_rating\"", log);
        // A tick afterwards reports the party as outside with no menu open.
        Assert.Contains("Main party is outside; open menu: none.", Tick());
    }

    [Fact]
    public void TheMainPartyInsideAnEnemyFortificationIsMovedOutside()
    {
        var campaign = NewCampaign();
        var ours = Kingdom("ours", Lord("king"));
        var theirs = Kingdom("theirs", Lord("queen", true));
        // The kingdoms must be at war, and the castle owned by the other side's ruling clan, for
        // the main party's stay to count as being inside an enemy fortification.
        FactionManager.DeclareWar(ours, theirs);
        var castle = new Settlement("castle") { Name = new TextObject("Castle"), IsFortification = true, OwnerClan = theirs.RulingClan };
        var main = campaign.MainParty = new MobileParty("main") { ActualClan = ours.RulingClan, CurrentSettlement = castle };

        // Calls the behaviour's settlement check for the main party alone. The module must move
        // the party out and log the settlement's name, its id and its owner.
        var log = Logged(() => new PartyDiplomaticHandlerCampaignBehavior().CheckSettlementSuitabilityForParties([main]));

        Assert.Null(main.CurrentSettlement);
        Assert.Contains("FIXED: The main party was inside Castle (castle) of theirs, which it is at war with. Moved it outside.", log);
    }

    [Fact]
    public void ABattleWhoseUpdateThrowsIsClosedFromTheTick()
    {
        NewCampaign();
        var defenders = Party("defenders", 5);
        var battle = new MapEvent(MapEvent.BattleTypes.FieldBattle);
        defenders.Party.MapEventSide = battle.DefenderSide;
        // A map event party with no party behind it, on the second side, makes the battle's update
        // throw a NullReferenceException.
        battle.AttackerSide.Parties.Add(new MapEventParty(null));
        var attackers = Party("attackers", 3);
        attackers.Party.MapEventSide = battle.AttackerSide;

        // The update's exception must be caught and logged, not raised, and the battle left open.
        var log = Logged(battle.Update);
        Assert.Contains("failed its update: NullReferenceException", log);
        Assert.False(battle.IsFinalized);

        // The next tick closes the failing battle. Finalising still throws, yet the battle ends up
        // finalised and both real parties end up with no map event. The log reports the failed
        // finalise and the detach count.
        log = Tick();
        Assert.True(battle.IsFinalized);
        Assert.Null(defenders.MapEvent);
        Assert.Null(attackers.MapEvent);
        Assert.Contains("FinalizeEvent failed (NullReferenceException", log);
        Assert.Contains("(1 parties detached).", log);
        // Once the battle is finalised, a further update logs nothing.
        Assert.Empty(Logged(battle.Update));
    }

    [Fact]
    public void AHeroSavedAliveWithADeathMarkLoadsDeadAndAHeroThatFailsToLoadIsSkipped()
    {
        NewCampaign();
        var killed = Lord("killed");
        killed.DeathMark = KillCharacterAction.KillCharacterActionDetail.DiedInBattle;
        // With its private perks field cleared and a death mark set on a living hero, this hero's
        // AfterLoad must end with the hero dead.
        typeof(Hero).GetField("_heroPerks", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(killed, null);
        var broken = Lord("broken");
        // A hero with no developer: its AfterLoad throws, and the exception must be logged and
        // skipped. Since the hero has no death mark, it stays alive.
        typeof(Hero).GetField("_heroDeveloper", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(broken, null);

        var log = Logged(() =>
        {
            killed.AfterLoad();
            broken.AfterLoad();
        });

        Assert.Equal(Hero.CharacterStates.Dead, killed.HeroState);
        Assert.True(broken.IsAlive);
        Assert.Contains("FIXED: Hero killed (killed) was killed (DiedInBattle) but the save still had the hero Active", log);
        Assert.Contains("Hero broken (broken) has no hero data but was never killed; left as is.", log);
        Assert.Contains("FIXED: Hero broken failed to load: NullReferenceException", log);
    }

    [Fact]
    public void WeighingAWarWithALeaderlessFactionIsNeutralAndTheCrashingCallOfAlliesIsSkipped()
    {
        NewCampaign();
        var ours = Kingdom("ours", Lord("king"));
        var leaderless = Kingdom("leaderless", null);
        var judge = Kingdom("judge", Lord("judge_lord"));
        var score = 1f;

        var log = Logged(() =>
        {
            // Weighing a war against a kingdom with no leader must give a neutral 0 instead of
            // crashing. Score starts at 1, so a call that never assigned it fails the check.
            score = new DefaultDiplomacyModel().GetRelationScore(ours, leaderless, judge);
            // The alliance behaviour's war hook crashes for the leaderless kingdom; the module
            // must catch this and log one skipped call.
            new AllianceCampaignBehavior().OnWarDeclared(leaderless, ours);
        });

        Assert.Equal(0f, score);
        Assert.Contains("FIXED: Weighing a war crashed (ours [ours] against leaderless [leaderless]) because leaderless [leaderless] has no leader.", log);
        Assert.Contains("FIXED: Skipped 1 call to war that crashed (leaderless [leaderless] against ours [ours]): NullReferenceException", log);
    }

    [Fact]
    public void KillingAHeroWhoIsNotOnHisTroopListStillKillsHim()
    {
        NewCampaign();
        var band = Party("band", 3);
        var lost = Lord("lost");
        // The hero claims to belong to band but is not on its roster, so taking him off the troop
        // list fails.
        lost.PartyBelongedTo = band;

        // Killing him must still succeed and leave the roster's three recruits untouched.
        var log = Logged(() => KillCharacterAction.MakeDead(lost, true));

        Assert.False(lost.IsAlive);
        Assert.Equal(3, band.MemberRoster.TotalHealthyCount);
        Assert.Contains("FIXED: Hero lost (lost, clan none) could not be taken off the troop list of band [band]", log);
        // The roster still throws for an index past its end, so the module's handling does not
        // hide other roster index errors.
        Assert.Throws<IndexOutOfRangeException>(() => band.MemberRoster.AddToCountsAtIndex(4, -1));
    }

    [Fact]
    public void ABirthRepairsItsParentsAndTakesALordTemplateForABrokenOne()
    {
        NewCampaign();
        // The culture is registered with the object manager and has lady as its only lord
        // template. The mother's character is given no name, which is what makes it broken.
        var culture = Game.Current.ObjectManager.RegisterObject(new CultureObject("empire"));
        var body = new MBBodyProperty("lady_body");
        var lady = new CharacterObject("lady") { Name = new TextObject("Lady"), Culture = culture, IsFemale = true, BodyPropertyRange = body };
        culture.LordTemplates.Add(lady);
        var mother = Lord("mother", true);
        mother.CharacterObject.Name = null;
        var father = Lord("father");
        mother.Culture = father.Culture = culture;
        Hero? child = null;

        // The birth must fill in the mother's culture and body shape from her culture's template,
        // lady, and must base the child on lady instead of on the nameless character.
        var log = Logged(() => child = HeroCreator.DeliverOffSpring(mother, father, true));

        Assert.Same(lady, child!.CharacterObject.OriginalCharacter);
        Assert.Same(body, mother.CharacterObject.BodyPropertyRange);
        Assert.Same(culture, father.CharacterObject.Culture);
        Assert.Contains("FIXED: Hero mother [mother] had no culture or body shape on the server, filled them from the hero's own culture empire and lady", log);
        Assert.Contains("FIXED: Child of hero mother [mother] would have copied that hero's broken character (no name", log);
    }

    [Fact]
    public void TheCaptivityUpdateNeverRunsAndThePrisonerIsReportedOnce()
    {
        var campaign = NewCampaign();
        // Starts the player's captivity under a two-man party; two updates follow.
        PlayerCaptivity.StartCaptivity(Party("captors", 2).Party);

        var log = Logged(() =>
        {
            // Neither update may open a captivity menu, and across both updates the prisoner line
            // must appear only once.
            PlayerCaptivity.Update(0.1f);
            PlayerCaptivity.Update(0.1f);
        });

        Assert.Null(campaign.CurrentMenuContext);
        Assert.Single(Regex.Matches(log, "is a prisoner of captors"));
    }

    [Fact]
    public void AHeroNamedWithoutAFirstNameGetsOneBeforeCoopSendsIt()
    {
        NewCampaign();
        var named = Lord("named");
        var nameless = Lord("nameless");

        var log = Logged(() =>
        {
            // One hero is named with a name but a null first name, the other with no names at all;
            // each must get a first name before the coop name data is built.
            named.SetName(new TextObject("Ann"), null);
            nameless.SetName(null, null);
        });

        Assert.Contains("No-first-name check on", LoadLog);
        // The coop name data built from the hero carries Ann as the first name, so the first name
        // was taken from the given name.
        Assert.Equal("Ann", new HeroChangeNameData(named, named.Name, named.FirstName).FirstName);
        // With no name at all, the first name ends up as the very same object as the name.
        Assert.Same(nameless.Name, nameless.FirstName);
        Assert.Contains("FIXED: Hero named (Ann, clan none) was named with no first name", log);
        Assert.Contains("FIXED: Hero nameless (from ?) was named with no name at all", log);
    }

    [Fact]
    public void TheTimedChecksCloseEmptyBattlesFreeStrayPartiesResetStrandedLordsAndReport()
    {
        var campaign = NewCampaign();
        // lone's second side is empty. late starts empty but gains men after the first tick, so
        // its battle must stay open. raid is a raid with an empty defending side, and it too must
        // stay open.
        var lone = Battle(Party("holders", 4), Party("routed", 0));
        var late = Party("late", 0);
        var refilled = Battle(Party("guards", 2), late);
        var raid = Battle(Party("village", 0), Party("raiders", 5), MapEvent.BattleTypes.Raid);
        var stray = Party("stray", 2);
        // dropped is taken off the manager's list, so its parties still point at a battle that no
        // longer runs, and the checks must free both.
        var dropped = Battle(stray, Party("gone", 1));
        campaign.MapEventManager.MapEvents.Remove(dropped);
        var lord = Lord("stranded");
        lord.Clan = new Clan("clan") { Name = new TextObject("Clan") };
        // A lord leads a party holding only himself, counted as wounded, with a captive in its
        // prison roster and another party following him in an army. The checks must make both
        // heroes fugitives, empty the prison roster, drop the leader and dissolve the army.
        var lordly = Party("lordly", 0, lord);
        lordly.MemberRoster.AddToCounts(lord.CharacterObject, 1, 1);
        lord.PartyBelongedTo = lordly;
        var captive = Lord("captive");
        lordly.PrisonRoster.AddToCounts(captive.CharacterObject, 1);
        captive.PartyBelongedToAsPrisoner = lordly.Party;
        captive.ChangeState(Hero.CharacterStates.Prisoner);
        var follower = Party("follower", 3);
        follower.Army = new Army(lordly);

        // Ticks are spread over the first minute after the campaign was seen. late is refilled
        // after the first tick, so its battle is no longer empty by the later ticks.
        var log = Tick(20.5);
        late.MemberRoster.AddToCounts(new CharacterObject("recruit"), 3);
        log += Tick(25.5) + Tick(30.5) + Tick(35.5) + Tick(40.5) + Tick(60.5);

        Assert.True(lone.IsFinalized);
        // The side that still had men is the winner.
        Assert.Equal(BattleSideEnum.Defender, lone.WinningSide);
        Assert.False(refilled.IsFinalized);
        Assert.False(raid.IsFinalized);
        Assert.Contains("FIXED: Closed empty battle", log);
        Assert.Null(stray.MapEvent);
        Assert.Contains("FIXED: Freed 2 parties from a battle that had already ended", log);
        Assert.Equal(Hero.CharacterStates.Fugitive, lord.HeroState);
        Assert.Null(lordly.LeaderHero);
        Assert.Equal(Hero.CharacterStates.Fugitive, captive.HeroState);
        Assert.Equal(0, lordly.PrisonRoster.Count);
        Assert.Null(follower.Army);
        Assert.Contains("FIXED: Reset stranded (Clan): the party had no healthy men", log);
        Assert.Contains("Report: fixed", log);
        Assert.Contains("Save now to keep the fixes.", log);
    }
}
