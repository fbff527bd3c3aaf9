// Stand-in for the coop framework's outcome of a command: whether it worked, and what it printed.
namespace Common.Commands
{
    public sealed class CoopCommandResult
    {
        public CoopCommandResult(bool succeeded, string output)
        {
            Succeeded = succeeded;
            Output = output;
        }

        public bool Succeeded { get; }

        public string Output { get; }
    }
}
