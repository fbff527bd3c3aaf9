// Stand-in for the naval DLC's manager: the one instance, and the map scene wrapper it works with.
namespace NavalDLC
{
    public class NavalDLCManager
    {
        public static NavalDLCManager Instance = new NavalDLCManager();

        public INavalMapSceneWrapper MapSceneWrapper { get; set; }
    }
}
