// Stand-in for the coop framework's entry of a loaded module: its id and version.
namespace GameInterface.Services.Modules
{
    public sealed class ModuleInfo
    {
        public ModuleInfo(string id, string version)
        {
            Id = id;
            Version = version;
        }

        public string Id { get; }

        public string Version { get; }
    }
}
