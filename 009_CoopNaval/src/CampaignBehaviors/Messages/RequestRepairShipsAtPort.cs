using Common.Messaging;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace Coop.Naval.CampaignBehaviors.Messages;

/// <summary>
/// Asks for the party's ships to be repaired at the port it is in.
/// </summary>
public record RequestRepairShipsAtPort(MobileParty MobileParty, Settlement Settlement) : ICommand;
