// Stand-in for another mod's settings sync on a client: started for a module folder, whose settings
// it takes from the server; between changes a tick has nothing to take.
namespace GarreVan
{
    public static class ClientSync
    {
        public static void Start(Action<string> log, string moduleFolder)
        {
            log("ClientSync started for " + moduleFolder + ".");
        }

        public static void Tick(float dt)
        {
        }
    }
}
