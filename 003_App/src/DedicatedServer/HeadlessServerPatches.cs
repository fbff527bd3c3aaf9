/*
 * Harmony patches that keep game and co-op code running without a display or a user. Each static
 * class has an Apply method that patches one method with a prefix (one also adds a postfix) and
 * logs a line. Returning false from a prefix skips the original method, and a value the prefix
 * writes to __result becomes the call's return value. The ImGui patches find their types by name
 * and throw if those types are absent, while the siege and hero guards log and skip when their
 * method is missing.
 */
using DedicatedServer;
using App.Checks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using HarmonyLib;
using Serilog;

namespace DedicatedServer
{
    static class LoadingScreenGuardPatch
    {
        public static void Apply(Harmony harmony)
        {
            var imguiModule = CoopDriver.EnsureLoaded("Solromex.Bannerlord.Server.ImguiRendering");
            // throwOnError is true, so a missing ImGuiBatcher type throws here instead of leaving
            // the guard unapplied.
            var batcherType = imguiModule.GetType("Solromex.Bannerlord.Server_ImGuiRendering.ImGuiBatcher", true);
            harmony.Patch(
                original: AccessTools.PropertyGetter(batcherType, "IsForcedToRestart"),
                prefix: new HarmonyMethod(typeof(LoadingScreenGuardPatch), nameof(FalseResultPrefix)));
            Console.WriteLine("[Server Host] Applied headless IsForcedToRestart guard");
        }

        /// <summary>
        /// Every read of IsForcedToRestart returns false and the real getter never runs.
        /// </summary>
        static bool FalseResultPrefix(ref bool __result)
        {
            __result = false;
            return false;
        }
    }

    static class ViewGuardPatches
    {
        public static void Apply(Harmony harmony)
        {
            var imguiModule = CoopDriver.EnsureLoaded("Solromex.Bannerlord.Server.ImguiRendering");
            var hostType = imguiModule.GetType("Solromex.Bannerlord.Server_ImGuiRendering.ImGuiHost", true);
            harmony.Patch(
                original: AccessTools.PropertyGetter(hostType, "Current"),
                prefix: new HarmonyMethod(typeof(ViewGuardPatches), nameof(NullResultPrefix)));
            Console.WriteLine("[Server Host] Applied headless ImGui Current guard");
        }

        /// <summary>
        /// Every read of ImGuiHost.Current returns null and the real getter never runs.
        /// </summary>
        static bool NullResultPrefix(ref object? __result)
        {
            __result = null;
            return false;
        }
    }

    static class ModuleValidationLogPatch
    {
        public static void Apply(Harmony harmony)
        {
            harmony.Patch(
                original: AccessTools.Method(typeof(GameInterface.Services.Modules.Validators.ModuleValidator), nameof(GameInterface.Services.Modules.Validators.ModuleValidator.Validate)),
                prefix: new HarmonyMethod(typeof(ModuleValidationLogPatch), nameof(ValidatePrefix)),
                postfix: new HarmonyMethod(typeof(ModuleValidationLogPatch), nameof(ValidatePostfix)));
            Console.WriteLine("[Server Host] Applied module validation logger");
        }

        /// <summary>
        /// Harmony hands the __state set here to the postfix of the same call, which lets the
        /// postfix log the inputs.
        /// </summary>
        static void ValidatePrefix(
            IEnumerable<GameInterface.Services.Modules.ModuleInfo> serverModules,
            IEnumerable<GameInterface.Services.Modules.ModuleInfo> clientModules,
            out ValidationState __state)
        {
            // The sequences are copied into lists, and a null sequence becomes an empty list, so
            // Names never sees null.
            __state = new ValidationState
            {
                ServerModules = serverModules?.ToList() ?? new List<GameInterface.Services.Modules.ModuleInfo>(),
                ClientModules = clientModules?.ToList() ?? new List<GameInterface.Services.Modules.ModuleInfo>()
            };
        }

        /// <summary>
        /// Harmony binds error to the original's parameter of that name, and __result to its return
        /// value; true logs "Passed", false logs the error text.
        /// </summary>
        static void ValidatePostfix(ValidationState __state, string error, bool __result)
            => Console.WriteLine($"[Module Validation] Server={Names(__state.ServerModules)} Client={Names(__state.ClientModules)} Result={(__result ? "Passed" : "Failed: " + JsonFormatter.StripControlChars(error))}");

        static string Names(List<GameInterface.Services.Modules.ModuleInfo> modules)
            => JsonFormatter.StripControlChars(string.Join(",", modules.Select(b => $"{b.Id}@{b.Version}")));

        sealed class ValidationState
        {
            public List<GameInterface.Services.Modules.ModuleInfo> ServerModules;
            public List<GameInterface.Services.Modules.ModuleInfo> ClientModules;
        }
    }

    static class NativeAutoSaveSuppressPatch
    {
        public static void Apply(Harmony harmony)
        {
            harmony.Patch(
                original: AccessTools.Method(typeof(TaleWorlds.CampaignSystem.SaveHandler), nameof(TaleWorlds.CampaignSystem.SaveHandler.SetSaveArgsOnGameMenuBack)),
                prefix: new HarmonyMethod(typeof(NativeAutoSaveSuppressPatch), nameof(SetSaveArgsPrefix)));
            Console.WriteLine("[Server Host] Suppressed native campaign autosave; Co-op player-save payloads remain authoritative");
        }

        /// <summary>
        /// With no parameters and a constant false, every call to SetSaveArgsOnGameMenuBack is
        /// skipped.
        /// </summary>
        static bool SetSaveArgsPrefix() => false;
    }

    static class SiegeCampPositionGuardPatch
    {
        public static void Apply(Harmony harmony)
        {
            var original = AccessTools.Method(typeof(TaleWorlds.CampaignSystem.Siege.BesiegerCamp), "GetNearestBesiegerCampAroundObserverPosition");
            if (original == null)
            {
                Console.WriteLine("[Server Host] Siege camp guard: GetNearestBesiegerCampAroundObserverPosition not found");
                return;
            }

            harmony.Patch(
                original,
                prefix: new HarmonyMethod(typeof(SiegeCampPositionGuardPatch), nameof(EmptyFramesFallbackPrefix)));
            Console.WriteLine("[Server Host] Applied siege camp zero-vector guard");
        }

        static bool EmptyFramesFallbackPrefix(
            TaleWorlds.CampaignSystem.Siege.BesiegerCamp __instance,
            TaleWorlds.CampaignSystem.Party.MobileParty mobileParty,
            TaleWorlds.Library.MatrixFrame[] siegeCamp1GlobalFrames,
            TaleWorlds.Library.MatrixFrame[] siegeCamp2GlobalFrames,
            ref TaleWorlds.CampaignSystem.CampaignVec2 __result)
        {
            // If either frame array has any entry, the original method runs unchanged.
            if ((siegeCamp1GlobalFrames != null && siegeCamp1GlobalFrames.Length > 0) || (siegeCamp2GlobalFrames != null && siegeCamp2GlobalFrames.Length > 0))
            {
                return true;
            }

            var besieged = __instance.SiegeEvent?.BesiegedSettlement;
            // With no frames, the result is the besieged settlement's gate position, or the
            // party's own position when there is no siege event or settlement.
            __result = besieged != null ? besieged.GatePosition : mobileParty.Position;
            return false;
        }
    }

    static class HeroSpawnGuardPatch
    {
        public static void Apply(Harmony harmony)
        {
            var original = AccessTools.Method(typeof(TaleWorlds.CampaignSystem.CampaignBehaviors.HeroSpawnCampaignBehavior), "SpawnFreeHeroAndAddToCurrentCity");
            if (original == null)
            {
                Console.WriteLine("[Server Host] HeroSpawn guard: SpawnFreeHeroAndAddToCurrentCity not found");
                return;
            }
            harmony.Patch(original, prefix: new HarmonyMethod(typeof(HeroSpawnGuardPatch), nameof(SkipTemplatelessClanPrefix)));
            Console.WriteLine("[Server Host] Applied HeroSpawnCampaignBehavior templateless-clan guard");
        }

        static bool SkipTemplatelessClanPrefix(TaleWorlds.CampaignSystem.Clan clan)
        {
            // A null clan or one with no minor-faction templates skips the spawn; any other clan
            // lets the original run.
            if (clan?.MinorFactionCharacterTemplates == null || clan.MinorFactionCharacterTemplates.Count == 0)
            {
                return false;
            }
            return true;
        }
    }

    static class InquiryAutoAcceptPatch
    {
        public static void Apply(Harmony harmony)
        {
            harmony.Patch(
                original: AccessTools.Method(typeof(TaleWorlds.Library.InformationManager), "ShowInquiry"),
                prefix: new HarmonyMethod(typeof(InquiryAutoAcceptPatch), nameof(ShowInquiryPrefix)));
            Console.WriteLine("[Server Host] Applied headless InquiryAutoAccept guard");
        }

        /// <summary>
        /// The inquiry is never shown: its title and body are logged and only the affirmative
        /// action runs. A null data logs empty text and invokes nothing.
        /// </summary>
        static bool ShowInquiryPrefix(TaleWorlds.Library.InquiryData data)
        {
            Console.WriteLine($"[Headless Inquiry] Auto-accepted inquiry '{data?.TitleText}' with body: {data?.Text}");
            data?.AffirmativeAction?.Invoke();
            return false;
        }
    }
}
