// Stand-in for the sandbox's game manager: a new game is the campaign that the given function makes.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace SandBox
{
    public class SandBoxGameManager : MBGameManager
    {
        private readonly Func<Campaign> _createCampaign;

        public SandBoxGameManager(Func<Campaign> createCampaign)
        {
            _createCampaign = createCampaign;
        }

        protected override GameType CreateGameType() => _createCampaign();
    }
}
