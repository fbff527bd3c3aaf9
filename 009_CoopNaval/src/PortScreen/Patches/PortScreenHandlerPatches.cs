/*
 * Intercepts the confirm step of four port screen handler types and turns it into a published
 * command instead of applying the changes locally. The prefix works out the mode and the parties
 * on each side from the concrete handler type. It gathers the pending buy, sell, repair, rename,
 * upgrade, figurehead and send lists together with the main hero, clan and party. It publishes the
 * bundle through the message broker. The original OnConfirmChanges never runs on any path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common;
using Common.Messaging;
using Coop.Naval.PortScreen.Data;
using Coop.Naval.PortScreen.Messages;
using HarmonyLib;
using NavalDLC.ViewModelCollection.Port.PortScreenHandlers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Coop.Naval.PortScreen.Patches
{
    [HarmonyPatch]
    [HarmonyPatchCategory("NavalPatches")]
    static class PortScreenHandlerPatches
    {
        /// <summary>
        /// Harmony patches each method yielded here with the same prefix, so all four handlers
        /// share one confirm path.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.DeclaredMethod(typeof(PortScreenTradeModeHandler), nameof(PortScreenTradeModeHandler.OnConfirmChanges));
            yield return AccessTools.DeclaredMethod(typeof(PortScreenLootModeHandler), nameof(PortScreenLootModeHandler.OnConfirmChanges));
            yield return AccessTools.DeclaredMethod(typeof(PortScreenManageFleetModeHandler), nameof(PortScreenManageFleetModeHandler.OnConfirmChanges));
            yield return AccessTools.DeclaredMethod(typeof(PortScreenManageOtherFleetModeHandler), nameof(PortScreenManageOtherFleetModeHandler.OnConfirmChanges));
        }

        /// <summary>
        /// Returning false tells Harmony to skip the original method, so local changes are only
        /// applied by whatever handles the published command.
        /// </summary>
        [HarmonyPrefix]
        public static bool OnConfirmChangesPrefix(PortScreenHandler __instance)
        {
            // An unrecognised handler type also returns false, so the confirm does nothing at all:
            // no command and no original logic.
            if (!TryGetModeAndSides(__instance, out var mode, out var rightSide, out var leftSide))
                return false;

            // Buy and sell entries are info wrappers and are reduced to their Ship; the other
            // lists are passed on as they are.
            var command = new PortScreenChangesRequested(
                mode,
                rightSide,
                leftSide,
                Hero.MainHero,
                Clan.PlayerClan,
                MobileParty.MainParty,
                new MBReadOnlyList<TaleWorlds.CampaignSystem.Naval.Ship>(
                    __instance.ShipsToBuy.Select(info => info.Ship)),
                new MBReadOnlyList<TaleWorlds.CampaignSystem.Naval.Ship>(
                    __instance.ShipsToSell.Select(info => info.Ship)),
                __instance.ShipsToRepair,
                __instance.ShipsToRename,
                __instance.SelectedShipPieces,
                __instance.SelectedFigureheads,
                __instance.ShipsToSend);

            // The handler instance is passed as the message source alongside the command.
            MessageBroker.Instance.Publish(__instance, command);
            return false;
        }

        /// <summary>
        /// Maps the concrete handler to a mode. Trade fills both sides, ManageFleet and
        /// ManageOtherFleet fill only the right side, and Loot leaves both null.
        /// </summary>
        private static bool TryGetModeAndSides(PortScreenHandler handler, out PortScreenMode mode, out PartyBase rightSide, out PartyBase leftSide)
        {
            rightSide = null;
            leftSide = null;

            switch (handler)
            {
                case PortScreenTradeModeHandler trade:
                    mode = PortScreenMode.Trade;
                    rightSide = trade._rightOwner;
                    leftSide = trade._leftOwner;
                    return true;
                case PortScreenLootModeHandler _:
                    mode = PortScreenMode.Loot;
                    return true;
                case PortScreenManageFleetModeHandler fleet:
                    mode = PortScreenMode.ManageFleet;
                    rightSide = fleet._rightSide;
                    return true;
                case PortScreenManageOtherFleetModeHandler other:
                    mode = PortScreenMode.ManageOtherFleet;
                    rightSide = other._other;
                    return true;
            }

            // Trade is only a placeholder to satisfy the out parameter; the false return is what
            // callers act on.
            mode = PortScreenMode.Trade;
            return false;
        }
    }
}
