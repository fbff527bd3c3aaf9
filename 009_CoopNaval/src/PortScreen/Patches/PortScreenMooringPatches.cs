/*
 * On a client, both postfixes overwrite the results of GetCanStashShip and GetCanViewStash with an
 * invalid action info. Stashing ships and viewing the stash are then unavailable from the port
 * screen there. Where IsClient is false, the game's own result is kept.
 */
using Common;
using HarmonyLib;
using NavalDLC.ViewModelCollection.Port.PortScreenHandlers;
using TaleWorlds.Core;

namespace Coop.Naval.PortScreen.Patches
{
    [HarmonyPatch(typeof(PortScreenHandler))]
    [HarmonyPatchCategory("NavalPatches")]
    static class PortScreenMooringPatches
    {
        [HarmonyPatch(nameof(PortScreenHandler.GetCanStashShip))]
        [HarmonyPostfix]
        public static void GetCanStashShipPostfix(ref PortActionInfo __result)
        {
            if (ModInformation.IsClient)
                __result = PortActionInfo.CreateInvalid();
        }

        [HarmonyPatch(nameof(PortScreenHandler.GetCanViewStash))]
        [HarmonyPostfix]
        public static void GetCanViewStashPostfix(ref PortActionInfo __result)
        {
            if (ModInformation.IsClient)
                __result = PortActionInfo.CreateInvalid();
        }
    }
}
