namespace DedicatedServer;

internal static class BoolOperations
{
    /// <summary>True when <paramref name="value"/> holds and <paramref name="excluded"/> does not.</summary>
    internal static bool AndNot(bool value, bool excluded) => value && !excluded;
}
