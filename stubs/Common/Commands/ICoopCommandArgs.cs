// Stand-in for the coop framework's parsed command arguments.
namespace Common.Commands
{
    public interface ICoopCommandArgs
    {
        IReadOnlyList<string> Tokens { get; }
    }
}
