// Stand-in for the engine's stack of a party template: the fewest of it that a party gets.
namespace TaleWorlds.CampaignSystem.Party
{
    public readonly struct PartyTemplateStack
    {
        public PartyTemplateStack(int minValue)
        {
            MinValue = minValue;
        }

        public int MinValue { get; }
    }
}
