// Stand-in for the naval DLC's set-up behaviour: the stand-in campaign needs no naval set-up.
namespace NavalDLC.CampaignBehaviors
{
    public class NavalInitializationCampaignBehavior
    {
        public void OnAfterSessionLaunched()
        {
        }
    }
}
