// Stand-in for the coop framework's argument parser: the console's words, without the empty ones
// that repeated spaces leave.
namespace Common.Commands
{
    public sealed class CoopCommandArgsFactory : ICoopCommandArgsFactory
    {
        public bool TryFromConsoleTokens(string[] tokens, out ICoopCommandArgs args, out string error)
        {
            args = new CoopCommandArgs(tokens.Where(token => token.Length > 0).ToList());
            error = null;
            return true;
        }

        private sealed class CoopCommandArgs : ICoopCommandArgs
        {
            public CoopCommandArgs(IReadOnlyList<string> tokens)
            {
                Tokens = tokens;
            }

            public IReadOnlyList<string> Tokens { get; }
        }
    }
}
