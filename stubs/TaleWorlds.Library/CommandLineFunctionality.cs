// Stand-in for the engine's console functions: named functions that take the words after the name
// and return what they print. The stand-in engine has no functions of its own; modules add theirs.
namespace TaleWorlds.Library
{
    public static class CommandLineFunctionality
    {
        private static readonly Dictionary<string, CommandLineFunction> AllFunctions = new Dictionary<string, CommandLineFunction>();

        public static bool HasFunctionForCommand(string command) => AllFunctions.ContainsKey(command);

        // The engine's own functions would be collected here; the stand-in has none to add.
        public static void CollectCommandLineFunctions()
        {
        }

        public static string CallFunction(string concatName, string concatArguments, out bool found)
        {
            found = AllFunctions.TryGetValue(concatName, out var function);
            return found ? function.Call(concatArguments.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList()) : null;
        }

        private sealed class CommandLineFunction
        {
            private readonly Func<List<string>, string> _call;

            public CommandLineFunction(Func<List<string>, string> call)
            {
                _call = call;
            }

            public string Call(List<string> arguments) => _call(arguments);
        }
    }
}
