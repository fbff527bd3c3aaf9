// Stand-in for the coop framework's command registry: commands are registered by name (any case)
// and run with their parsed arguments.
namespace Common.Commands
{
    public sealed class CoopCommandRegistry : ICoopCommandRegistry
    {
        private readonly Dictionary<string, Func<ICoopCommandArgs, CoopCommandResult>> _commands =
            new Dictionary<string, Func<ICoopCommandArgs, CoopCommandResult>>(StringComparer.OrdinalIgnoreCase);

        public void Register(string name, Func<ICoopCommandArgs, CoopCommandResult> command) => _commands[name] = command;

        public bool Contains(string name) => _commands.ContainsKey(name);

        public CoopCommandResult ProcessCommand(string name, ICoopCommandArgs args) =>
            _commands.TryGetValue(name, out var command) ? command(args) : new CoopCommandResult(false, "unknown command " + name);
    }
}
