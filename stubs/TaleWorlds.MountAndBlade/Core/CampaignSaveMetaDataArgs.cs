// Stand-in for the engine's facts that a campaign writes into a save's metadata.
namespace TaleWorlds.Core
{
    public class CampaignSaveMetaDataArgs
    {
        public CampaignSaveMetaDataArgs(IReadOnlyDictionary<string, string> values)
        {
            Values = values;
        }

        public IReadOnlyDictionary<string, string> Values { get; }
    }
}
