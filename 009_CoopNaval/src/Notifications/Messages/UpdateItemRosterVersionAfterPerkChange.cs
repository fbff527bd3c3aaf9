using Common.Messaging;
using TaleWorlds.CampaignSystem.Roster;

namespace Coop.Naval.Notifications.Messages;

/// <summary>
/// An item roster whose version a perk change raised.
/// </summary>
public record UpdateItemRosterVersionAfterPerkChange(ItemRoster ItemRoster) : IMessage;
