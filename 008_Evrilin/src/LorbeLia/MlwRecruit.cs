/*
 * Hooks Coop's recruitment handler through Harmony so that cart positions holding converted custom
 * troops are sent to Coop as their normal troops, and the party's result is corrected afterwards.
 * PatchCoop finds Coop's types and members by name and installs a prefix and a postfix on
 * HandleOnRecruitmentDone. The prefix reads each cart entry, lets MlwRecruitRules.Rewrite choose
 * the positions to map, records the party's count and experience for each normal troop, and
 * rewrites those positions inside the argument array itself. The postfix receives that record
 * through Harmony's state and lets MlwRecruitRules.Swap correct what Coop added. World and
 * PartyRoster share one troop dictionary, so ids resolved in the prefix can be counted in the
 * postfix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrilin.ServerRules;
using HarmonyLib;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.ObjectSystem;

namespace LorbeLia
{
    /// <summary>
    /// My Little Warband keeps its own troop tree. Keep the normal added or
    /// removed count for each position, and put the converted custom character there.
    /// </summary>
    internal static class MlwRecruit
    {
        /// <summary>
        /// Coop's types are found by full name through reflection, so this code has no compile-time
        /// reference to Coop and does nothing when Coop is absent.
        /// </summary>
        private const string Handler = "GameInterface.Services.TroopRosters.Interfaces.TroopRosterInterface";
        private const string TroopInfo = "GameInterface.Services.TroopRosters.Messages.TroopInfo";
        private const string ObjectManager = "GameInterface.Services.ObjectManager.IObjectManager";
        /// <summary>
        /// Set as soon as the handler type exists, even if a later check fails, so later calls
        /// neither retry nor log the missing member again.
        /// </summary>
        private static bool _patched;
        /// <summary>
        /// These four are assigned only after every check passes and just before the patch is
        /// applied; the prefix reads them without null checks.
        /// </summary>
        private static ConstructorInfo _newTroopInfo;
        private static FieldInfo _heroId;
        private static FieldInfo _troopId;
        private static FieldInfo _index;
        /// <summary>
        /// Static flags, so each of these messages is logged at most once per process.
        /// </summary>
        private static bool _unknownLogged;
        private static bool _errorLogged;
        /// <summary>Patch Coop's recruitment handler when Coop is loaded.</summary>
        public static void PatchCoop()
        {
            if (_patched)
            {
                return;
            }
            Type handler = AccessTools.TypeByName(Handler);
            if (handler == null)
            {
                // Not this kind of Coop server; nothing to fix.
                return;
            }
            _patched = true;
            Type troopInfo = AccessTools.TypeByName(TroopInfo);
            // Each member lookup yields null when TroopInfo itself is missing, so the check below
            // can name the first absent piece.
            MethodInfo done = troopInfo == null ? null : AccessTools.Method(handler, "HandleOnRecruitmentDone", new Type[] { typeof(string), troopInfo.MakeArrayType() });
            ConstructorInfo constructor = troopInfo == null ? null : AccessTools.Constructor(troopInfo, new Type[] { typeof(string), typeof(string), typeof(int) });
            FieldInfo hero = troopInfo == null ? null : AccessTools.Field(troopInfo, "RecruiterHeroId");
            FieldInfo identifier = troopInfo == null ? null : AccessTools.Field(troopInfo, "CharacterObjectId");
            FieldInfo index = troopInfo == null ? null : AccessTools.Field(troopInfo, "TroopIndex");
            Type objects = AccessTools.TypeByName(ObjectManager);
            MethodInfo tryGetId = objects == null ? null : AccessTools.Method(objects, "TryGetId", new Type[] { typeof(object), typeof(string).MakeByRefType() });
            // The result names the first missing member, or is null when every lookup succeeded.
            string missing = MlwRecruitRules.FirstMissing(("Coop's GameInterface.Services.ObjectManager.IObjectManager.TryGetId(object, out string)", tryGetId), ("Coop's GameInterface.Services.TroopRosters.Messages.TroopInfo", troopInfo),
                ("TroopRosterInterface.HandleOnRecruitmentDone(string, TroopInfo[])", done), ("TroopInfo(string, string, int)", constructor),
                ("TroopInfo.RecruiterHeroId", hero), ("TroopInfo.CharacterObjectId", identifier), ("TroopInfo.TroopIndex", index));
            // Only reached with all three fields found; the prefix casts their values straight to
            // string, string and int.
            if (missing == null && (hero.FieldType != typeof(string) || identifier.FieldType != typeof(string) || index.FieldType != typeof(int)))
            {
                missing = "TroopInfo with string, string and int fields";
            }
            if (missing != null)
            {
                CoopBridge.Log("My Little Warband recruits are off: " + missing + " was not found in Coop, so Coop recruits as before.");
                return;
            }
            _newTroopInfo = constructor;
            _heroId = hero;
            _troopId = identifier;
            _index = index;
            // The prefix rewrites the cart before Coop handles it; the postfix corrects the roster
            // after.
            new Harmony("evrilin.servertools").Patch(done, prefix: new HarmonyMethod(typeof(MlwRecruit), nameof(Prefix)), postfix: new HarmonyMethod(typeof(MlwRecruit), nameof(Postfix)));
        }
        /// <summary>Save the original recruitment and describe the carts in server terms.</summary>
        private static void Prefix(object __instance, object[] __args, out object __state)
        {
            // A null state tells the postfix that nothing was rewritten.
            __state = null;
            // Both argument shapes are checked rather than assumed, and an empty cart is left
            // alone.
            if (__args.Length < 2 || __args[0] is not string party || __args[1] is not System.Array cart || cart.Length == 0)
            {
                return;
            }
            // A shallow copy, kept so the catch can restore any positions already replaced.
            System.Array original = (System.Array)cart.Clone();
            try
            {
                MlwCartEntry[] cartEntries = new MlwCartEntry[cart.Length];
                for (int i = 0; i < cart.Length; i++)
                {
                    object info = cart.GetValue(i);
                    // Each entry keeps the recruiter hero id, the troop id and the volunteer slot
                    // index Coop sent.
                    cartEntries[i] = new MlwCartEntry((string)_heroId.GetValue(info), (string)_troopId.GetValue(info), (int)_index.GetValue(info));
                }
                World world = new World(__instance);
                List<MlwMapped> mapped = new List<MlwMapped>();
                bool unknown;
                // Rewrite adds an MlwMapped for each position to change and sets unknown when some
                // entry looked custom but could not be resolved.
                MlwRecruitRules.Rewrite(cartEntries, world, mapped, out unknown);
                if (unknown && !_unknownLogged)
                {
                    _unknownLogged = true;
                    CoopBridge.Log("My Little Warband recruits: a cart asked for a troop the server does not know that looks like a custom troop; most likely CoopModPatch is not loaded on the server, so Coop skips it.");
                }
                // With no state set, the postfix does nothing.
                if (mapped.Count == 0)
                {
                    // A normal cart: the game and Coop give back the same number.
                    return;
                }
                // Returning here leaves the cart unchanged, since no position has been rewritten
                // yet.
                MobileParty mobileParty = CoopBridge.CoopObject<MobileParty>(__instance, party);
                if (mobileParty?.MemberRoster == null)
                {
                    return;
                }
                // Passing world.Troops lets the roster count by the same ids the World resolved
                // during Rewrite.
                PartyRoster roster = new PartyRoster(mobileParty.Name?.ToString() ?? "a party", mobileParty.MemberRoster, world.Troops);
                // Coop processes the recruiter's whole cart as one event. Two converted
                // positions may share an asset, and the later one must see what the earlier
                // one added, so count between the positions instead of once for each one.
                Dictionary<string, (int Count, int Xp)> before = mapped.Select(m => m.NativeId).Distinct().ToDictionary(id => id, id => (roster.Count(id), roster.Xp(id)));
                foreach (MlwMapped entry in mapped)
                {
                    // Writes into the very array Coop receives, so Coop recruits the normal troop
                    // while keeping the hero id and slot index.
                    cart.SetValue(_newTroopInfo.Invoke(new object[] { entry.HeroId, entry.NativeId, entry.Index }), entry.Position);
                }
                __state = new State(world, roster, mapped, before);
            }
            catch (Exception e)
            {
                // Mapping is a nicety. If the game's classes have moved, the official
                // recruits are the correct fallback; never ruin a recruitment over it.
                Array.Copy(original, cart, cart.Length);
                // The copy above undoes any replaced positions, and the null state keeps the
                // postfix from swapping.
                __state = null;
                LogErrorOnce(e, "that cart went to Coop as it came");
            }
        }
        /// <summary>Correct Coop's count and experience.</summary>
        private static void Postfix(object __state)
        {
            if (__state is not State state)
            {
                return;
            }
            try
            {
                // Swap compares the roster with the counts taken before Coop ran and returns how
                // many troops it exchanged.
                int swaps = MlwRecruitRules.Swap(state.Mapped, state.Before, state.World, state.Roster);
                if (swaps > 0)
                {
                    CoopBridge.Log("My Little Warband recruits: " + state.Roster.PartyName + " got " + swaps + " custom troop(s) in place of the normal ones.");
                }
            }
            catch (Exception e)
            {
                LogErrorOnce(e, "the party keeps the normal troops Coop gave it");
            }
        }
        private static void LogErrorOnce(Exception e, string result)
        {
            // Only the first failure is logged, whichever hook raised it.
            if (_errorLogged)
            {
                return;
            }
            _errorLogged = true;
            CoopBridge.Log("My Little Warband recruits failed, so " + result + ": " + e.GetType().Name + ": " + e.Message);
        }
        /// <summary>Everything the postfix needs.</summary>
        private sealed record State(World World, PartyRoster Roster, List<MlwMapped> Mapped, Dictionary<string, (int Count, int Xp)> Before);
        /// <summary>
        /// The game's objects behind the ids Coop sends.
        /// </summary>
        private sealed class World : IMlwRecruitWorld
        {
            private readonly object _handler;
            private readonly Dictionary<string, TaleWorlds.CampaignSystem.Hero> _heroes = new Dictionary<string, TaleWorlds.CampaignSystem.Hero>();
            /// <summary>The troop behind each id the postfix may have to count.</summary>
            public readonly Dictionary<string, TaleWorlds.CampaignSystem.CharacterObject> Troops = new Dictionary<string, TaleWorlds.CampaignSystem.CharacterObject>();
            /// <summary>
            /// The handler is kept because Coop resolves ids through it.
            /// </summary>
            public World(object handler)
            {
                _handler = handler;
            }
            /// <summary>
            /// A cached troop is used when present; otherwise Coop is asked to resolve the id, and
            /// only a found troop is cached.
            /// </summary>
            public bool TryCartTroop(string troopId, out bool custom)
            {
                TaleWorlds.CampaignSystem.CharacterObject troop = Troops.TryGetValue(troopId, out TaleWorlds.CampaignSystem.CharacterObject known)
                    ? known : CoopBridge.CoopObject<TaleWorlds.CampaignSystem.CharacterObject>(_handler, troopId);
                // Custom is decided from the troop's game string id, not from the id Coop sent.
                custom = troop != null && MlwRecruitRules.IsCustomId(troop.StringId);
                if (troop == null)
                {
                    return false;
                }
                Troops[troopId] = troop;
                return true;
            }
            public int SlotCount(string heroId)
            {
                // A hero that cannot be found, or has no volunteer array, reports zero slots.
                return Hero(heroId)?.VolunteerTypes?.Length ?? 0;
            }
            public bool TrySlotTroop(string heroId, int index, out string troopId, out bool custom)
            {
                TaleWorlds.CampaignSystem.CharacterObject troop = Slot(heroId, index);
                // The slot's troop is turned back into Coop's id so it can be compared with cart
                // ids.
                troopId = troop == null ? null : CoopBridge.CoopId(_handler, troop);
                custom = troop != null && MlwRecruitRules.IsCustomId(troop.StringId);
                if (troopId != null)
                {
                    // Remember the troop behind this id for the postfix.
                    Troops[troopId] = troop;
                }
                // True whenever the slot holds a troop, even if Coop gave it no id.
                return troop != null;
            }
            public bool SameTroop(string troopId, string heroId, int index)
            {
                // Reference equality: the cart's id must resolve to the exact object sitting in
                // that hero's slot.
                return Troops.TryGetValue(troopId, out TaleWorlds.CampaignSystem.CharacterObject troop) && ReferenceEquals(troop, Slot(heroId, index));
            }
            private TaleWorlds.CampaignSystem.CharacterObject Slot(string heroId, int index)
            {
                TaleWorlds.CampaignSystem.CharacterObject[] slots = Hero(heroId)?.VolunteerTypes;
                // A missing hero or an index outside the array gives null instead of throwing.
                return slots == null || index < 0 || index >= slots.Length ? null : slots[index];
            }
            private TaleWorlds.CampaignSystem.Hero Hero(string heroId)
            {
                // A failed lookup stores null too, so a missing hero is asked of Coop only once
                // per cart.
                if (!_heroes.TryGetValue(heroId, out TaleWorlds.CampaignSystem.Hero hero))
                {
                    _heroes[heroId] = hero = CoopBridge.CoopObject<TaleWorlds.CampaignSystem.Hero>(_handler, heroId);
                }
                return hero;
            }
        }
        /// <summary>One party's troops, addressed by the id the postfix holds.</summary>
        private sealed class PartyRoster : IMlwRoster
        {
            private readonly TaleWorlds.CampaignSystem.Roster.TroopRoster _roster;
            private readonly Dictionary<string, TaleWorlds.CampaignSystem.CharacterObject> _troops;
            public PartyRoster(string partyName, TaleWorlds.CampaignSystem.Roster.TroopRoster roster, Dictionary<string, TaleWorlds.CampaignSystem.CharacterObject> troops)
            {
                PartyName = partyName;
                _roster = roster;
                _troops = troops;
            }
            public string PartyName { get; }
            /// <summary>
            /// Each method indexes the shared dictionary directly and throws for an id the World
            /// never resolved.
            /// </summary>
            public int Count(string troopId)
            {
                return _roster.GetTroopCount(_troops[troopId]);
            }
            public int Xp(string troopId)
            {
                return _roster.GetElementXp(_troops[troopId]);
            }
            public void Add(string troopId, int count, int xpChange)
            {
                // Adds count troops and xpChange experience for the resolved troop; Swap may pass
                // negative values to remove.
                _roster.AddToCounts(_troops[troopId], count, false, 0, xpChange, true);
            }
        }
    }
}
