/*
 * Keeps the veteran's wisdom behaviour on the server and reworks how perk unlocks affect item
 * rosters. The daily party tick runs only on the server. When a perk opens, the original runs only
 * where CallOriginalPolicy allows it. Clients otherwise do nothing. The server instead bumps the
 * roster version for three Boatswain perks on player heroes and publishes that roster.
 */
using Common;
using Common.Messaging;
using Coop.Naval.Notifications.Messages;
using GameInterface.Policies;
using GameInterface.Services.Heroes.Extensions;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using NavalDLC.CharacterDevelopment;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Siege;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalVeteransWisdomCampaignBehaviour))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalVeteransWisdomCampaignBehaviourPatches
{
    [HarmonyPatch(nameof(NavalVeteransWisdomCampaignBehaviour.OnDailyTickParty))]
    [HarmonyPrefix]
    public static bool OnDailyTickPartyPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalVeteransWisdomCampaignBehaviour.OnPerkOpened))]
    [HarmonyPrefix]
    public static bool OnPerkOpenedPrefix(NavalVeteransWisdomCampaignBehaviour __instance, Hero hero, PerkObject perk)
    {
        // This check comes first, so an allowed call runs the original on any machine, client or
        // server.
        if(CallOriginalPolicy.IsOriginalAllowed())
            return true;
        if(ModInformation.IsClient)
            return false;
        var mobileParty = hero.PartyBelongedTo;
        // Only NavalHorde, Optimization and GildedPurse trigger the update, and only for a player
        // hero who belongs to a party. Any other case returns false with no effect.
        if (mobileParty is not null && hero.IsPlayerHero() && (perk == NavalPerks.Boatswain.NavalHorde || perk == NavalPerks.Boatswain.Optimization || perk == NavalPerks.Boatswain.GildedPurse))
        {
            hero.PartyBelongedTo.ItemRoster.UpdateVersion();
            UpdateItemRosterVersionAfterPerkChange message = new(hero.PartyBelongedTo.ItemRoster);
            MessageBroker.Instance.Publish<UpdateItemRosterVersionAfterPerkChange>(__instance, message);
        }
        return false;
    }
}
