using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace Evrilin.IgPartySize
{
    // Improved Garrisons builds its own party size model on the game's default one, so
    // another mod's model loaded before it is no longer used and that mod's party
    // sizes, and its tooltips, are left as the game has them. IG keeps its own rules
    // for special parties, garrison multipliers and disabled sizes.
    //
    // This part patches Improved Garrisons' model so its base result comes from the
    // model under it, and leaves a note on the process so it is installed only once.
    internal static class PartySizeHandBack
    {
        private static readonly object Gate = new object();
        private static bool _tried;
        private static bool _baseCallFound;
        private static bool _failLogged;
        // The Improved Garrisons model type and the game's own BaseModel getter, captured once.
        private static Type _igType;
        private static Func<MBGameModel<PartySizeLimitModel>, PartySizeLimitModel> _baseModel;
        private static MethodInfo _defaultMemberLimit;
        private static Action<string> _log;
        // One decision per model under us; it is made again and logged when that model changes.
        private static volatile Decision _decision;
        private sealed class Decision
        {
            public Decision(PartySizeLimitModel previous, bool handsBack)
            {
                Previous = previous;
                HandsBack = handsBack;
            }
            public PartySizeLimitModel Previous { get; }
            public bool HandsBack { get; }
        }
        // Counts the calls into the level below, so a mod that asks about another party
        // gets the game's own answer instead of looping back through us.
        [ThreadStatic]
        private static int _depth;

        public static void TryInstall(Action<string> log)
        {
            // Only the first call goes on. A second caller returns at once, even while the first
            // is still installing, and the log sink stays the first one given.
            lock (Gate)
            {
                if (_tried)
                    return;
                _tried = true;
                _log = log;
            }

            try
            {
                // The hand-back was already installed in this process, so there is
                // nothing to add.
                if (AppDomain.CurrentDomain.GetData(PartySizeHandBackRules.ProcessKey) != null)
                    return;

                var igModelType = AccessTools.TypeByName(PartySizeHandBackRules.IgModelType);
                if (igModelType == null)
                {
                    Log(PartySizeHandBackRules.NotLoadedLine);
                    return;
                }

                var defParamTypes = new[] { typeof(PartyBase), typeof(bool), typeof(bool) };
                var igMember = AccessTools.DeclaredMethod(igModelType,
                    "GetPartyMemberSizeLimit", defParamTypes);
                _defaultMemberLimit = AccessTools.DeclaredMethod(typeof(DefaultPartySizeLimitModel),
                    "GetPartyMemberSizeLimit", defParamTypes);
                var igGarrison = AccessTools.DeclaredMethod(typeof(DefaultPartySizeLimitModel),
                    "CalculateGarrisonPartySizeLimit",
                    new[] { typeof(Settlement), typeof(bool) });

                var baseModelGetter = typeof(MBGameModel<PartySizeLimitModel>)
                    .GetProperty("BaseModel",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.GetGetMethod(true);
                // The message names only the first missing piece, in this order: IG's override,
                // then BaseModel, then the game's methods.
                if (igMember == null || _defaultMemberLimit == null || igGarrison == null || baseModelGetter == null)
                {
                    Log(PartySizeHandBackRules.MissingLine(igMember == null
                        ? "Improved Garrisons' GetPartyMemberSizeLimit"
                        : baseModelGetter == null
                            ? "the game's MBGameModel.BaseModel"
                            : "the game's DefaultPartySizeLimitModel methods"));
                    return;
                }
                // The getter is bound open, so the Func's argument is the instance BaseModel is
                // read from. No instance is fixed here.
                _baseModel = (Func<MBGameModel<PartySizeLimitModel>, PartySizeLimitModel>)Delegate.CreateDelegate(
                    typeof(Func<MBGameModel<PartySizeLimitModel>, PartySizeLimitModel>), baseModelGetter);
                _igType = igModelType;

                // The process note is set before any patch is tried, so a later copy in the same
                // process skips even if a patch below fails.
                AppDomain.CurrentDomain.SetData(PartySizeHandBackRules.ProcessKey,
                    typeof(PartySizeHandBack).Assembly.GetName().Name);

                var harmony = new Harmony(PartySizeHandBackRules.HarmonyId);
                // The base call in Improved Garrisons' own override is patched so the
                // result it falls back on comes from the model under it.
                harmony.Patch(igMember,
                    transpiler: new HarmonyMethod(typeof(PartySizeHandBack), nameof(SwapBaseResult)));
                // harmony.Patch runs the transpiler before it returns, so _baseCallFound already
                // tells whether the call was found. When it was not, IG's method runs as the game
                // wrote it, and the garrison prefix is not added.
                if (!_baseCallFound)
                {
                    Log(PartySizeHandBackRules.MissingLine(
                        "the base call in Improved Garrisons' GetPartyMemberSizeLimit"));
                    return;
                }
                // Improved Garrisons does not ask its own override from the garrison
                // limit, it calls the game's model directly, so patch that one on the
                // game's model type.
                try
                {
                    harmony.Patch(igGarrison, prefix: new HarmonyMethod(typeof(PartySizeHandBack),
                        nameof(GarrisonLimitPrefix)));
                }
                catch (Exception e)
                {
                    // The other sizes are unaffected, so the message says only that.
                    Log(PartySizeHandBackRules.GarrisonOffLine(
                        e.GetType().Name + ": " + e.Message));
                    return;
                }
                Log(PartySizeHandBackRules.InstalledLine);
            }
            catch (Exception e)
            {
                Log(PartySizeHandBackRules.MissingLine(e.GetType().Name + ": " + e.Message));
            }
        }

        // The base call is followed by a call to a method of ours, whose result Improved
        // Garrisons then goes on to use, combining it with its own specials or multipliers.
        private static IEnumerable<CodeInstruction> SwapBaseResult(IEnumerable<CodeInstruction> instructions)
        {
            var after = AccessTools.Method(typeof(PartySizeHandBack), nameof(AfterBaseMemberLimit));
            bool swapped = false;
            var output = new List<CodeInstruction>();
            foreach (var instruction in instructions)
            {
                output.Add(instruction);
                // Only the first call to the game's method is followed. Any later base call keeps
                // the game's result.
                if (!swapped && _defaultMemberLimit != null && instruction.Calls(_defaultMemberLimit))
                {
                    swapped = true;
                    _baseCallFound = true;
                    // The base result is still on the stack. With this instance, party,
                    // isCurrentlyAtSea and includeDescriptions added, the stack matches
                    // AfterBaseMemberLimit's five parameters in order, so a change to either side
                    // must change the other.
                    output.Add(new CodeInstruction(OpCodes.Ldarg_0));
                    output.Add(new CodeInstruction(OpCodes.Ldarg_1));
                    output.Add(new CodeInstruction(OpCodes.Ldarg_2));
                    output.Add(new CodeInstruction(OpCodes.Ldarg_3));
                    output.Add(new CodeInstruction(OpCodes.Call, after));
                }
            }
            return output;
        }

        private static ExplainedNumber AfterBaseMemberLimit(ExplainedNumber baseResult,
            DefaultPartySizeLimitModel instance, PartyBase party, bool isCurrentlyAtSea,
            bool includeDescriptions)
        {
            // Null keeps the game's result, and that includes a call nested inside one made from
            // here.
            var model = Previous(instance);
            if (model == null)
                return baseResult;
            // Raised around the call so that if the model below asks IG's model again on this
            // thread, Previous returns null and the game's result is used instead of recursing.
            _depth++;
            try
            {
                return model.GetPartyMemberSizeLimit(party, isCurrentlyAtSea, includeDescriptions);
            }
            catch (Exception e)
            {
                Failed(e);
                return baseResult;
            }
            finally
            {
                _depth--;
            }
        }

        // Improved Garrisons asks the game's garrison limit directly rather than asking
        // its own override, so what it falls back on is replaced here.
        private static bool GarrisonLimitPrefix(DefaultPartySizeLimitModel __instance, Settlement settlement,
            bool includeDescriptions, ref ExplainedNumber __result)
        {
            var model = Previous(__instance);
            // True lets the game's method run as usual. False, after a successful call, skips it
            // and keeps __result.
            if (model == null)
                return true;
            _depth++;
            try
            {
                __result = model.CalculateGarrisonPartySizeLimit(settlement, includeDescriptions);
                return false;
            }
            catch (Exception e)
            {
                Failed(e);
                return true;
            }
            finally
            {
                _depth--;
            }
        }

        // The model under Improved Garrisons, read from the game's own BaseModel, or null
        // when nothing is to be handed back. It is checked every time so a model another
        // mod swaps in mid game is followed.
        private static PartySizeLimitModel Previous(DefaultPartySizeLimitModel instance)
        {
            var igType = _igType;
            var baseModel = _baseModel;
            // The garrison prefix sits on the game's type, so every model built on it comes here;
            // only IG's instances are handed back.
            if (igType == null || baseModel == null || _depth > 0 || !igType.IsInstanceOfType(instance))
                return null;
            try
            {
                var model = baseModel(instance);
                var decision = _decision;
                // A Decision is one immutable object, so the model and its verdict are read
                // together through the volatile field. A new one is made and logged only when
                // BaseModel returns a different reference, null included.
                if (decision == null || !ReferenceEquals(decision.Previous, model))
                {
                    var typeName = model?.GetType().FullName;
                    // The instance was already checked to be IG's, hence true. A null model gives
                    // a null name, which never hands back.
                    decision = new Decision(model, PartySizeHandBackRules.HandsBack(true, typeName));
                    _decision = decision;
                    Log(decision.HandsBack
                        ? PartySizeHandBackRules.HandBackLine(typeName)
                        : PartySizeHandBackRules.GameModelLine);
                }
                return decision.HandsBack ? model : null;
            }
            catch (Exception e)
            {
                Failed(e);
                return null;
            }
        }

        private static void Failed(Exception e)
        {
            // Only the first failure in the process is logged; later ones fall back without a
            // message.
            if (_failLogged)
                return;
            _failLogged = true;
            Log(PartySizeHandBackRules.FailedLine(e.GetType().Name + ": " + e.Message));
        }

        private static void Log(string line)
        {
            // A throwing log sink must not break a party size call.
            try { _log?.Invoke(PartySizeHandBackRules.LogPrefix + line); }
            catch (Exception) { }
        }
    }

    // The names and the messages of every part of it.
    internal static class PartySizeHandBackRules
    {
        public const string IgModelType = "ImprovedGarrisons.Models.GarrisonpartySizeLimitModel";
        public const string DefaultModelType = "TaleWorlds.CampaignSystem.GameComponents.DefaultPartySizeLimitModel";
        public const string HarmonyId = "evrilin.ig-party-size";
        // Set on AppDomain.CurrentDomain once the hand-back is installed, so it is not
        // installed twice in one process.
        public const string ProcessKey = "Evrilin.IgPartySizeHandBack";
        public const string LogPrefix = "Improved Garrisons party size: ";
        public const string NotLoadedLine = "Improved Garrisons is not loaded, party sizes are left alone.";
        public const string InstalledLine =
            "ready, Improved Garrisons builds on another mod's party size model when one is loaded before it.";
        public const string GameModelLine =
            "no other mod's party size model is loaded before Improved Garrisons, so it is left as it is.";

        public static string HandBackLine(string previousType)
        {
            return "Improved Garrisons now builds on " + previousType
                + ", so that mod's party sizes and tooltips count again. Improved Garrisons' own special parties and multipliers stay.";
        }

        public static string MissingLine(string what)
        {
            return "off, " + what + " was not found. Party sizes are left as Improved Garrisons has them.";
        }

        public static string GarrisonOffLine(string error)
        {
            return "the garrison limit patch failed (" + error
                + "), so a garrison limit asked from Improved Garrisons' model directly comes from the game's model. Other party sizes, garrison parties too, still build on the model before it.";
        }

        public static string FailedLine(string error)
        {
            return "the model before Improved Garrisons failed (" + error
                + "), Improved Garrisons' own result is used.";
        }

        // Hands back only from Improved Garrisons' model, and only to a model that is
        // neither the game's default one nor Improved Garrisons' own.
        public static bool HandsBack(bool instanceIsIg, string previousType)
        {
            // A null or empty name, as from a null BaseModel, never hands back.
            if (!instanceIsIg || string.IsNullOrEmpty(previousType))
                return false;
            // Handing back to IG's own type would lead into IG again, and the default model gives
            // what IG already has. Names are compared exactly, by full type name.
            return previousType != DefaultModelType && previousType != IgModelType;
        }
    }
}
