// Stand-in for the engine's explained number: a base value and what is added to it.
namespace TaleWorlds.CampaignSystem
{
    public struct ExplainedNumber
    {
        public ExplainedNumber(float baseNumber = 0f, bool includeDescriptions = false)
        {
            ResultNumber = baseNumber;
        }

        public float ResultNumber { get; private set; }

        public void Add(float value)
        {
            ResultNumber += value;
        }
    }
}
