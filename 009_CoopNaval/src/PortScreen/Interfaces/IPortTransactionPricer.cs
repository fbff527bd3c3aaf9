using Coop.Naval.PortScreen.Data;
using TaleWorlds.CampaignSystem.Party;

namespace Coop.Naval.PortScreen.Interfaces
{
    /// <summary>
    /// Prices port screen edits in gold.
    /// </summary>
    public interface IPortTransactionPricer
    {
        int GetTradeCost(PortScreenChanges changes);

        int GetRepairCost(PartyBase owner);
    }
}
