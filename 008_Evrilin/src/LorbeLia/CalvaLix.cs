/*
 * Registers server console commands and applies the clan cap, server rules and recruit patches
 * when the game module loads and at later lifecycle hooks. Each patch runs through a guard that
 * turns an exception into one console line instead of stopping the module. On dedicated servers it
 * also starts a settings sync loader and ticks it, and the server rules, every application frame.
 * Each command goes through a wrapper that turns a null argument list into an empty one and turns
 * exceptions into EVRILIN_ERROR text. The troop commands find a hero's party, read or change its
 * member roster, and report before and after values through the Text helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evrilin.ServerRules;
using GarreVan;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
namespace LorbeLia
{
    /// <summary>
    /// Module entry point; the same static state is shared by every lifecycle hook, so repeated
    /// hooks reuse the loader and the rules failure latch.
    /// </summary>
    public sealed class ToolsSubModule : MBSubModuleBase
    {
        public const string Version = "1";
        public const string HarmonyId = "evrilin.servertools";
        /// <summary>
        /// Created at most once by SettingsSyncSafely and then reused by every later call and by
        /// each tick.
        /// </summary>
        private static SettingsSyncLoader _settingsSync;
        /// <summary>
        /// Set before the tick-time attempt, so a failing creation is not retried on every frame.
        /// </summary>
        private static bool _settingsSyncTried;
        /// <summary>
        /// Latches after the first rules exception so RulesSafely skips all later runs, including
        /// per-frame ticks.
        /// </summary>
        private static bool _rulesBroken;
        /// <summary>
        /// Commands are registered here and again at the module screen hook; Register's guard makes
        /// the second call return early.
        /// </summary>
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            Register();
            if (TaleWorlds.MountAndBlade.GameNetwork.IsDedicatedServer)
                ClanCapSafely(ClanCap.PatchGame);
            if (GameNetwork.IsDedicatedServer)
                RulesSafely(ServerRules.PatchGame);
        }
        /// <summary>
        /// Patches and settings sync run here for coop, and again from
        /// OnGameInitializationFinished, so each guard helper can be entered more than once per
        /// session.
        /// </summary>
        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
            Register();
            ClanCapSafely(ClanCap.PatchCoop);
            RulesSafely(ServerRules.PatchCoop);
            MlwRecruitSafely();
            SettingsSyncSafely();
        }
        public override void OnGameInitializationFinished(TaleWorlds.Core.Game game)
        {
            base.OnGameInitializationFinished(game);
            ClanCapSafely(ClanCap.PatchCoop);
            RulesSafely(ServerRules.PatchCoop);
            MlwRecruitSafely();
            SettingsSyncSafely();
        }
        /// <summary>
        /// Runs every frame; on a dedicated server without a loader, one extra creation attempt is
        /// made, and after that only an existing loader is ticked.
        /// </summary>
        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);
            if (_settingsSync == null && !_settingsSyncTried &&
                TaleWorlds.MountAndBlade.GameNetwork.IsDedicatedServer)
            {
                _settingsSyncTried = true;
                SettingsSyncSafely();
            }
            // If creation threw, _settingsSync stays null and nothing is ticked; if TryLoad threw,
            // the loader exists and is still ticked.
            if (_settingsSync != null) _settingsSync.Tick(dt);
            if (GameNetwork.IsDedicatedServer)
                RulesSafely(() => ServerRules.Tick(dt));
        }
        internal static SettingsSyncLoader SettingsSync { get { return _settingsSync; } }

        /// <summary>
        /// Does nothing off a dedicated server. The first successful call builds the loader from
        /// the assembly folder and the folder two levels above it, and every call then runs
        /// TryLoad(0f).
        /// </summary>
        private static void SettingsSyncSafely()
        {
            if (!TaleWorlds.MountAndBlade.GameNetwork.IsDedicatedServer) return;
            try
            {
                if (_settingsSync == null)
                {
                    string dir = Path.GetDirectoryName(typeof(ToolsSubModule).Assembly.Location) ?? ".";
                    // For an assembly in Modules/X/bin/Sub, dir is Modules/X/bin/Sub and module
                    // resolves to Modules/X.
                    string module = Path.GetFullPath(Path.Combine(dir, "..", ".."));
                    _settingsSync = new SettingsSyncLoader(false, dir, module,
                        line => { try { Console.WriteLine("[LorbeLia] " + LogLine.Clean(line)); } catch { } },
                        "Start");
                }
                _settingsSync.TryLoad(0f);
            }
            catch (Exception e)
            {
                // Logging is wrapped again so a console failure inside the catch cannot escape the
                // lifecycle hook.
                try
                {
                    Console.WriteLine("[LorbeLia] " + LogLine.Clean(
                        "Settings sync disabled: " + e.GetType().Name + ": " + e.Message));
                }
                catch { }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClanCapSafely(Action patch)
        {
            try { patch(); }
            catch (Exception e)
            {
                try { Console.WriteLine("[LorbeLia] " + LogLine.Clean(
                    "Max clans per kingdom is not active: " + e.GetType().Name + ": " + e.Message)); }
                catch { }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MlwRecruitSafely()
        {
            if (!TaleWorlds.MountAndBlade.GameNetwork.IsDedicatedServer) return;
            try { MlwRecruit.PatchCoop(); }
            catch (Exception e)
            {
                try { Console.WriteLine("[LorbeLia] " + LogLine.Clean(
                    "My Little Warband recruits are off: " + e.GetType().Name + ": " + e.Message)); }
                catch { }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RulesSafely(Action run)
        {
            if (_rulesBroken) return;
            try { run(); }
            catch (Exception e)
            {
                _rulesBroken = true;
                try { Console.WriteLine("[LorbeLia] " + LogLine.Clean(
                    "Server rules are not active: " + e.GetType().Name + ": " + e.Message)); }
                catch { }
            }
        }

        private static void Register()
        {
            // Called from both OnSubModuleLoad and OnBeforeInitialModuleScreenSetAsRoot.
            // "evrilin.clancap" is added last below, so finding it means a previous call already
            // registered every command.
            if (CommandLineFunctionality.HasFunctionForCommand("evrilin.clancap")) return;
            // Built-in commands are collected first so the dictionary is filled before additions;
            // any failure here is ignored.
            try { CommandLineFunctionality.CollectCommandLineFunctions(); } catch (Exception) { }
            // The command table and the nested function type are reached through reflection; if
            // either is missing, no command is added.
            FieldInfo all = typeof(CommandLineFunctionality).GetField("AllFunctions",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            Type functionType = typeof(CommandLineFunctionality)
                .GetNestedType("CommandLineFunction", BindingFlags.Public | BindingFlags.NonPublic);
            object raw = all == null ? null : all.GetValue(null);
            IDictionary map = raw as IDictionary;
            // Each handler is wrapped in a new instance of the nested function type, built through
            // its constructor taking the delegate.
            void Add(string name, Func<List<string>, string> run)
            {
                // An existing entry is kept as is, so a name that is already registered keeps its
                // first handler.
                if (map.Contains(name)) return;
                map[name] = Activator.CreateInstance(functionType,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { run }, CultureInfo.InvariantCulture);
            }
            // Add is only called after this check, so map and functionType are non-null inside it.
            if (map == null || functionType == null) return;
            Add("evrilin.ping", Safe(delegate(List<string> _) { return "CALVALIX v" + Version; }));
            Add("evrilin.heroes", Safe(HeroCommands.Heroes));
            Add("evrilin.hero", Safe(HeroCommands.Profile));
            Add("evrilin.skills", Safe(DevelopmentCommands.SkillsCommand));
            Add("evrilin.equipment", Safe(HeroCommands.Equipment));
            Add("evrilin.inventory", Safe(ItemCommands.Inventory));
            Add("evrilin.roster", Safe(TroopCommands.Roster));
            Add("evrilin.gold", Safe(HeroCommands.Gold));
            Add("evrilin.set_gold", Safe(HeroCommands.SetGold));
            Add("evrilin.influence", Safe(HeroCommands.Influence));
            Add("evrilin.renown", Safe(HeroCommands.Renown));
            Add("evrilin.clan_tier", Safe(HeroCommands.ClanTier));
            Add("evrilin.health", Safe(HeroCommands.Health));
            Add("evrilin.age", Safe(HeroCommands.Age));
            Add("evrilin.skill", Safe(DevelopmentCommands.Skill));
            Add("evrilin.skill_xp", Safe(DevelopmentCommands.SkillXp));
            Add("evrilin.focus", Safe(DevelopmentCommands.Focus));
            Add("evrilin.attribute", Safe(DevelopmentCommands.Attribute));
            Add("evrilin.unspent", Safe(DevelopmentCommands.Unspent));
            Add("evrilin.troops", Safe(TroopCommands.Troops));
            Add("evrilin.heal_troops", Safe(TroopCommands.HealTroops));
            Add("evrilin.troop_xp", Safe(TroopCommands.TroopXp));
            // Giving and taking share ChangeItem, differing only in the sign passed as its second
            // argument.
            Add("evrilin.give_item", Safe(delegate(List<string> args) { return ItemCommands.ChangeItem(args, 1); }));
            Add("evrilin.take_item", Safe(delegate(List<string> args) { return ItemCommands.ChangeItem(args, -1); }));
            Add("evrilin.items", Safe(ItemCommands.Items));
            Add("evrilin.troop_types", Safe(TroopCommands.TroopTypes));
            Add("evrilin.world", Safe(WorldCommands.World));
            Add("evrilin.map", Safe(MapCommands.Map));
            Add("evrilin.terrain", Safe(TerrainCommands.Terrain));
            Add("evrilin.clancap", Safe(ClanCap.Command));
        }

        /// <summary>
        /// Every registered command goes through this wrapper, so callers always get a string back.
        /// </summary>
        private static Func<List<string>, string> Safe(Func<List<string>, string> command)
        {
            return delegate(List<string> args)
            {
                // A null argument list becomes an empty one, so commands can check args.Count. Any
                // exception is returned as a "EVRILIN_ERROR" line instead of reaching the console.
                try { return command(args ?? new List<string>()); }
                catch (Exception exception) { return "EVRILIN_ERROR " + Text.Clean(exception.GetType().Name + ": " + exception.Message); }
            };
        }
    }

    /// <summary>
    /// Console handlers for party troops; each takes the argument list and returns a result line or
    /// an EVRILIN_ERROR line.
    /// </summary>
    internal static class TroopCommands
    {
        /// <summary>
        /// Upper bound on the size of one troop change, in either direction, for evrilin.troops.
        /// </summary>
        public const int MaxTroops = 1000;

        /// <summary>
        /// Resolves args[0] to a hero through Text.TryHero and then takes its party. The error
        /// string comes from TryHero or names the hero that has no party; party is set to null
        /// first so it is assigned on every failure path.
        /// </summary>
        private static bool TryParty(List<string> args, string usage,
            out Hero hero, out MobileParty party, out string error)
        {
            party = null;
            if (!Text.TryHero(args, usage, out hero, out error)) return false;
            party = hero.PartyBelongedTo;
            if (party == null)
            {
                error = "EVRILIN_ERROR hero '" + hero.StringId + "' has no party.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The PARTY header counts member troops and wounded without heroes, for example 50 men
        /// including 2 heroes gives 48. After it comes one TROOP line per roster element, members
        /// first and then prisoners, with elements that have no character left out.
        /// </summary>
        public static string Roster(List<string> args)
        {
            MobileParty party; string error; TroopRoster roster; Hero hero;
            if (!TryParty(args, "evrilin.roster <hero_id>", out hero, out party, out error)) return error;
            roster = party.MemberRoster;
            List<string> lines = new List<string> {
                Text.Line("PARTY", party.StringId,
                    Text.I(roster.TotalManCount - roster.TotalHeroes),
                    Text.I(roster.TotalWounded - roster.TotalWoundedHeroes))
            };
            void Dump(string kind, TroopRoster r)
            {
                foreach (TroopRosterElement e in r.GetTroopRoster())
                    if (e.Character != null)
                        lines.Add(Text.Line("TROOP", kind, e.Character.StringId,
                            Text.Clean(e.Character.Name == null ? null : e.Character.Name.ToString()),
                            Text.I(e.Number), Text.I(e.WoundedNumber), Text.I(e.Xp),
                            Text.B(e.Character.IsHero), Text.I(e.Character.Tier),
                            e.Character.Culture == null ? "" : e.Character.Culture.StringId));
            }
            Dump("members", roster);
            Dump("prisoners", party.PrisonRoster);
            return Text.Lines(lines);
        }

        /// <summary>
        /// args[1] is the troop id and args[2] a count from -1000 to 1000 other than 0. Positive
        /// counts are added; negative ones remove as many as exist. The reply compares the actual
        /// totals before and after the change.
        /// </summary>
        public static string Troops(List<string> args)
        {
            MobileParty party; string error; CharacterObject troop; Hero hero;
            if (!TryParty(args, "evrilin.troops <hero_id> <troop_id> <count>", out hero, out party, out error)) return error;
            troop = args.Count > 1 ? MBObjectManager.Instance.GetObject<CharacterObject>(args[1]) : null;
            if (troop == null) return "EVRILIN_ERROR troop '" + Text.Clean(args.Count > 1 ? args[1] : "") + "' not found.";
            // Heroes are refused as troops; only regular characters can be added or removed this
            // way.
            if (troop.IsHero) return "EVRILIN_ERROR heroes cannot be given or taken as troops.";
            int count;
            if (!Text.TryInt(args, 2, -MaxTroops, MaxTroops, out count) || count == 0)
                return "EVRILIN_ERROR count must be between -" + Text.I(MaxTroops) + " and " + Text.I(MaxTroops) + ", not 0";
            TroopRoster roster = party.MemberRoster;
            // Sums Number over every element holding this character, so the totals before and
            // after include all of its stacks.
            int Before() { return roster.GetTroopRoster().Where(e => e.Character == troop).Sum(e => e.Number); }
            int old = Before();
            if (count > 0) roster.AddToCounts(troop, count, false, 0, 0, true, -1);
            else
            {
                // Removal is capped at the amount present: with 10 present, 4 of them wounded, and
                // count -15, removing is 10 and wounded drops by min(10,4)=4, so the wounded count
                // never exceeds the total.
                int removing = Math.Min(-count, old);
                int wounded = roster.GetTroopRoster().Where(e => e.Character == troop).Sum(e => e.WoundedNumber);
                if (removing > 0) roster.AddToCounts(troop, -removing, false, -Math.Min(removing, wounded), 0, true, -1);
            }
            int now = Before();
            return Text.Set(hero, "troop:" + troop.StringId, old, now);
        }

        /// <summary>
        /// Clears the wounded count of each non-hero element and reports non-hero wounded before
        /// and after.
        /// </summary>
        public static string HealTroops(List<string> args)
        {
            MobileParty party; string error; Hero hero;
            if (!TryParty(args, "evrilin.heal_troops <hero_id>", out hero, out party, out error)) return error;
            TroopRoster roster = party.MemberRoster;
            int before = roster.TotalWounded - roster.TotalWoundedHeroes;
            // Iterates over a copy because AddToCounts changes the roster while the loop runs.
            foreach (TroopRosterElement e in roster.GetTroopRoster().ToList())
                if (e.Character != null && !e.Character.IsHero && e.WoundedNumber > 0)
                    roster.AddToCounts(e.Character, 0, false, -e.WoundedNumber, 0, true, -1);
            return Text.Set(hero, "wounded", before, roster.TotalWounded - roster.TotalWoundedHeroes);
        }

        /// <summary>
        /// Gives each non-hero element in the member roster one AddXpToTroop call with an amount
        /// from 1 to 1000000, and reports the summed non-hero Xp before and after.
        /// </summary>
        public static string TroopXp(List<string> args)
        {
            MobileParty party; string error; Hero hero;
            if (!TryParty(args, "evrilin.troop_xp <hero_id> <xp>", out hero, out party, out error)) return error;
            int amount;
            if (!Text.TryInt(args, 1, 1, 1000000, out amount)) return "EVRILIN_ERROR xp must be between 1 and 1000000";
            TroopRoster roster = party.MemberRoster;
            int Total()
            {
                return roster.GetTroopRoster().Where(n => n.Character != null && !n.Character.IsHero).Sum(o => o.Xp);
            }
            int before = Total();
            foreach (TroopRosterElement e in roster.GetTroopRoster().ToList())
                if (e.Character != null && !e.Character.IsHero) roster.AddXpToTroop(e.Character, amount);
            return Text.Set(hero, "troop_xp", before, Total());
        }

        /// <summary>
        /// Lists every character that is not a hero or template, has an id and has one of five
        /// occupations, one TT line each with id, name, culture id and name, tier, formation class,
        /// mounted and ranged flags. The arguments are ignored and the lines go to Text.ToFile
        /// under "troop_types".
        /// </summary>
        public static string TroopTypes(List<string> args)
        {
            List<string> records = new List<string>();
            foreach (CharacterObject character in MBObjectManager.Instance.GetObjectTypeList<CharacterObject>())
            {
                if (character == null || character.IsHero || character.IsTemplate || string.IsNullOrEmpty(character.StringId)) continue;
                if (character.Occupation != Occupation.Soldier && character.Occupation != Occupation.ChildTroop &&
                    character.Occupation != Occupation.Guard && character.Occupation != Occupation.Wanderer &&
                    character.Occupation != Occupation.Gangster) continue;
                records.Add(Text.Line("TT", character.StringId, Text.Clean(character.Name == null ? null : character.Name.ToString()),
                    character.Culture == null ? "" : character.Culture.StringId, Text.Clean(character.Culture == null || character.Culture.Name == null ? null : character.Culture.Name.ToString()),
                    Text.I(character.Tier), character.DefaultFormationClass.ToString(), Text.B(character.IsMounted), Text.B(character.IsRanged)));
            }
            return Text.ToFile("troop_types", records);
        }
    }
}
