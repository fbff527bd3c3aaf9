// Stand-in for the coop framework's parser of command arguments.
namespace Common.Commands
{
    public interface ICoopCommandArgsFactory
    {
        bool TryFromConsoleTokens(string[] tokens, out ICoopCommandArgs args, out string error);
    }
}
