using Common.Messaging;
using NavalDLC.CampaignBehaviors;
using TaleWorlds.CampaignSystem;

namespace Coop.Naval.CampaignBehaviors.Messages;

/// <summary>
/// The naval formations a hero saved, for his fleet alone or in an army.
/// </summary>
public record NavalOrderOfBattleSaved(Hero Hero, List<NavalOrderOfBattleCampaignBehavior.NavalOrderOfBattleFormationData> FormationInfos, bool IsInArmy) : IMessage;
