using Common.Messaging;
using TaleWorlds.CampaignSystem;

namespace Coop.Naval.Notifications.Messages;

/// <summary>
/// Tells the owner of a destroyed party of his clan what its remaining ships fetched.
/// </summary>
public record NotifyShipsGoldRecovered(Clan Clan, Hero Owner, int Gold) : IMessage;
