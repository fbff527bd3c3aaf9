// Stand-in for the campaign's save handler: the metadata of a save of the campaign (its modules
// and game version), and the autosave that leaving a game menu arms.
using TaleWorlds.Core;
using TaleWorlds.ModuleManager;
using TaleWorlds.SaveSystem;

namespace TaleWorlds.CampaignSystem
{
    public class SaveHandler
    {
        public bool IsAutoSaveArmed { get; private set; }

        public CampaignSaveMetaDataArgs GetSaveMetaData() => new CampaignSaveMetaDataArgs(new Dictionary<string, string>
        {
            ["Modules"] = string.Join(";", ModuleHelper.GetActiveModules().Select(module => module.Id)),
            [MetaDataExtensions.ApplicationVersionKey] = MBSaveLoad.CurrentVersion.ToString(),
        });

        public void SetSaveArgsOnGameMenuBack()
        {
            IsAutoSaveArmed = true;
        }
    }
}
