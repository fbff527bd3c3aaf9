// Stand-in for the coop framework's check of a joining client's modules: the client must run the
// server's modules, each in the server's version, and no others.
namespace GameInterface.Services.Modules.Validators
{
    public class ModuleValidator
    {
        public bool Validate(IEnumerable<ModuleInfo> serverModules, IEnumerable<ModuleInfo> clientModules, out string error)
        {
            var server = serverModules.Select(m => m.Id + "@" + m.Version).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var client = clientModules.Select(m => m.Id + "@" + m.Version).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var missing = server.Except(client, StringComparer.OrdinalIgnoreCase).ToList();
            var extra = client.Except(server, StringComparer.OrdinalIgnoreCase).ToList();
            error = missing.Count + extra.Count == 0 ? null
                : "missing: " + string.Join(",", missing) + "; not on the server: " + string.Join(",", extra);
            return error == null;
        }
    }
}
