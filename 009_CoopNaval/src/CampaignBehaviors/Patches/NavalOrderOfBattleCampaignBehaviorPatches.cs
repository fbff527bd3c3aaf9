/*
 * Publishes the formation settings that the order-of-battle behaviour has just stored, so the
 * change can be shared with the rest of the coop layer.
 */
using Common;
using Common.Messaging;
using Coop.Naval.CampaignBehaviors.Messages;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalOrderOfBattleCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalOrderOfBattleCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(NavalOrderOfBattleCampaignBehavior.SetFormationInfos))]
    [HarmonyPostfix]
    private static void SetFormationInfosPostfix(List<NavalOrderOfBattleCampaignBehavior.NavalOrderOfBattleFormationData> formationInfos, bool isInArmy)
    {
        // This is a postfix with no server check, so it fires on any machine once the original
        // SetFormationInfos has finished. The message ties the formation list and army flag to
        // Hero.MainHero and is published with a null source.
        var message = new NavalOrderOfBattleSaved(Hero.MainHero, formationInfos, isInArmy);
        MessageBroker.Instance.Publish<NavalOrderOfBattleSaved>(null, message);
    }
}
