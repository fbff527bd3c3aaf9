/*
 * Declares two internal string constants on a static class, Seal and Ledger.
 */
namespace PrivoLin
{
    internal static class Kxgb4Wren
    {
        internal const string Seal = "5SHG-ce2ad988-wre";
        internal const string Ledger = "cz.5c68a0ddb1";
    }
}
