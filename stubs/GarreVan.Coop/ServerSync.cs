// Stand-in for another mod's settings sync on the server: started for a module folder, whose
// settings it serves; between changes a tick has nothing to send.
namespace GarreVan
{
    public static class ServerSync
    {
        public static void Start(Action<string> log, string moduleFolder)
        {
            log("ServerSync started for " + moduleFolder + ".");
        }

        public static void Tick(float dt)
        {
        }
    }
}
