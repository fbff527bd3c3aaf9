/*
 * Holds two fixed internal string constants, Seal and Ledger, for the assembly.
 */
namespace LorbeLia
{
    internal static class Kx32sDunlin
    {
        internal const string Seal = "ZGCD-1ac7bb35-dun";
        internal const string Ledger = "cz.a5a6427192";
    }
}
