/*
 * Splits raft-state handling between server and clients. Map event, ship destruction, army
 * departure and character change handlers run only on the server. Settlement entry and prisoner
 * capture never run the original. On the server they just turn off the raft state of the party
 * concerned. Prisoner release runs the original only for non-player heroes. On clients, the
 * continue option and raft state changes move the main party to the "player_raft_state_wait" menu.
 * Raft state changes run the original only on clients.
 */
using Common;
using GameInterface;
using GameInterface.Services.Heroes.Extensions;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using GameInterface.Services.Players.Data;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(RaftStateCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class RaftStateCampaignBehaviorPatches
{
	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnMapEventEnded))]
	[HarmonyPrefix]
	public static bool OnMapEventEndedPrefix()
	{
		return ModInformation.IsServer;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnShipDestroyed))]
	[HarmonyPrefix]
	public static bool OnShipDestroyedPrefix()
	{
		return ModInformation.IsServer;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnPartyLeftArmy))]
	[HarmonyPrefix]
	public static bool OnPartyLeftArmyPrefix()
	{
		return ModInformation.IsServer;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnSettlementEntered))]
	[HarmonyPrefix]
	public static bool OnSettlementEnteredPrefix(MobileParty mobileParty)
	{
		if(ModInformation.IsClient)
			return false;

		// On the server, entering a settlement only ends an active raft state for a non-null
		// party.
		if (mobileParty != null && mobileParty.IsInRaftState)
		{
			RaftStateChangeAction.DeactivateRaftStateForParty(mobileParty);
		}
		return false;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnHeroPrisonerTaken))]
	[HarmonyPrefix]
	public static bool OnHeroPrisonerTakenPrefix(Hero hero)
	{
		if(ModInformation.IsClient)
			return false;
		// Non-player heroes also return false, so the original never handles captured heroes.
		if(!hero.IsPlayerHero())
			return false;

		// The party is found through the player record's MobilePartyId via the resolved managers.
		// Any failed lookup returns with no effect.
		if (!ContainerProvider.TryResolve(out IPlayerManager playerManager))
			return false;
        
		if(!ContainerProvider.TryResolve(out IObjectManager objectManager))
			return false;
        
		if(!playerManager.TryGetPlayer(hero, out Player player))
			return false;
        
		if(!objectManager.TryGetObjectWithLogging(player.MobilePartyId, out MobileParty mobileParty))
			return false;
        
		if(!mobileParty.IsInRaftState)
			return false;
        
		RaftStateChangeAction.DeactivateRaftStateForParty(mobileParty);
		return false;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnHeroPrisonerReleased))]
	[HarmonyPrefix]
	public static bool OnHeroPrisonerReleasedPrefix(Hero prisoner)
	{
		if(ModInformation.IsClient)
			return false;

		// On the server, player prisoners are kept from the original release handling.
		return !prisoner.IsPlayerHero();
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnPlayerCharacterChanged))]
	[HarmonyPrefix]
	public static bool OnPlayerCharacterChangedPrefix()
	{
		return ModInformation.IsServer;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.player_raft_state_continue_on_consequence))]
	[HarmonyPrefix]
	public static bool PlayerRaftStateContinueOnConsequencePrefix()
	{
		// Runs on every machine and always goes to the wait menu instead of running the original
		// consequence.
		GameMenu.SwitchToMenu("player_raft_state_wait");
		return false;
	}

	[HarmonyPatch(nameof(RaftStateCampaignBehavior.OnMobilePartyRaftStateChanged))]
	[HarmonyPrefix]
	public static bool OnMobilePartyRaftStateChangedPrefix(MobileParty mobileParty)
	{
		// This is the reverse of the other handlers: the server skips the original and clients run
		// it.
		if(ModInformation.IsServer)
			return false;
        
		// When the main party leaves raft state while the "player_raft_state" menu is open, the
		// client switches to the wait menu and skips the original. Every other change runs the
		// original.
		if (!mobileParty.IsInRaftState && mobileParty.IsMainParty && Campaign.Current.CurrentMenuContext?.GameMenu?.StringId == "player_raft_state")
		{
			GameMenu.SwitchToMenu("player_raft_state_wait");
			return false;
		}

		return true;
	}
}
