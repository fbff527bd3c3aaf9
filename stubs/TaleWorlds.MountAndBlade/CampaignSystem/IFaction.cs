// Stand-in for the engine's faction: a clan or a kingdom, with its leader and its wars.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public interface IFaction
    {
        string StringId { get; }

        TextObject Name { get; }

        Hero Leader { get; }

        IFaction MapFaction { get; }

        uint Color { get; }

        bool IsAtWarWith(IFaction other);
    }
}
