// Stand-in for the coop framework's registry of named commands.
namespace Common.Commands
{
    public interface ICoopCommandRegistry
    {
        bool Contains(string name);

        CoopCommandResult ProcessCommand(string name, ICoopCommandArgs args);
    }
}
