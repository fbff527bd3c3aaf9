/*
 * Holds two internal string constants that other code can reference by name.
 */
namespace ImprovedGarrisonsCoopCompat
{
    internal static class KxantAvocet
    {
        internal const string Seal = "JNMU-4e21b32a-avo";
        internal const string Ledger = "cz.0fd02e7ac5";
    }
}
