namespace App;

/// <summary>Where a module descriptor's version came from.</summary>
internal sealed class VersionInfo
{
}
