using Common.Messaging;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace Coop.Naval.CampaignBehaviors.Messages;

/// <summary>
/// A port's naval patrol state: whether a patrol party is queued and for when, and the patrol party
/// it has. QueueTime holds the default when nothing is queued.
/// </summary>
public record NavalPatrolSettlementChanged(Settlement Settlement, bool IsQueued, CampaignTime QueueTime, MobileParty PatrolParty) : IMessage;
