namespace App;

/// <summary>The tokens set for one key: the first one, and the latest.</summary>
internal sealed class TokenInfo
{
    private string initial;
    private string current;

    internal void Set(string token)
    {
        initial ??= token;
        current = token;
    }

    internal string GetToken() => current;

    internal string GetInitialToken() => initial;
}
