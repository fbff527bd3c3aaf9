/*
 * Decides whether the WarSails option is on for the dedicated server, reports mismatches, and
 * resolves module file paths. Bootstrap reads the config file through ModConfig and module
 * activity through ModuleHelper. It picks message lines from ResolverState and hands them to
 * LogWriter, which writes a JSON pair to standard output and the lines to standard error, then
 * passes an exit code to its exit action. SetActive stores the decision under an app-domain key
 * that ModPathResolver.IsSessionFlagSet reads back. That lets a resolver built by CreateFor fall
 * back to its extra directory only while the flag is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using App.Localization;
using App.Platform;
using DedicatedServer;
using TaleWorlds.ModuleManager;

namespace App.Checks;

internal static class ResolverState
{
    /// <summary>
    /// Mirrors the app-domain entry; only SetWarSailsOn writes it, so WarSailsOn and
    /// IsSessionFlagSet agree after each call.
    /// </summary>
    private static bool warSailsOn;

    internal static bool WarSailsOn => warSailsOn;

    // Keeps the flag in the app domain so the early resolver can read it.
    internal static void SetWarSailsOn(bool value)
    {
        warSailsOn = value;
        // A boxed bool is stored, which is exactly what IsSessionFlagSet's type test accepts; any
        // other value type there would read back as false.
        AppDomain.CurrentDomain.SetData(StringTable.GetString784(), value);
    }

    internal static string[] FormatStatusLines(string configPath)
    {
        return new[]
        {
            $"{StringTable.GetString785()}{StringTable.Text154()}{StringTable.GetString786()}{configPath}{StringTable.Text009()}",
            StringTable.GetString787(),
        };
    }

    /// <summary>
    /// Returns lines only for an inconsistent or fully known state: config off with module active,
    /// config on with module inactive, or both on with a known path; e.g. (true, true, null, cfg)
    /// matches none and gives null.
    /// </summary>
    internal static string[] FormatActivationLines(bool configEnabled, bool moduleActive, string modulePath, string configPath)
    {
        if (!configEnabled && moduleActive)
        {
            return new[]
            {
                $"{StringTable.GetString788()}{StringTable.Text154()}{StringTable.GetString789()}{configPath}{StringTable.Text009()}",
                StringTable.GetString790(),
            };
        }

        if (configEnabled && !moduleActive)
        {
            return new[]
            {
                $"{StringTable.GetString791()}{configPath}{StringTable.GetString792()}{StringTable.Text154()}{StringTable.GetString793()}",
                StringTable.GetString794(),
            };
        }

        if (configEnabled && modulePath != null)
        {
            return new[]
            {
                $"{StringTable.GetString791()}{configPath}{StringTable.GetString792()}{modulePath}{StringTable.Text009()}",
                StringTable.GetString795(),
            };
        }

        // Reached when config and module are both off, or both on with a null module path; callers
        // must treat null as "nothing to log".
        return null;
    }

    internal static string[] FormatWarningLines(string configPath)
    {
        return new[]
        {
            StringTable.GetString796(),
            $"{StringTable.GetString797()}{configPath}{StringTable.GetString798()}{StringTable.Text154()}{StringTable.GetString799()}",
        };
    }
}

internal static class Bootstrap
{
    private static string ConfigFile => ModConfig.GetConfigFile(DsConfig.UserDir);

    internal static void Run()
    {
        // A null Current or null module list counts as not containing the module, so nothing is
        // logged.
        if (!ModConfig.ContainsWarSails(DsConfig.Current?.Modules))
        {
            return;
        }

        LogLines(ResolverState.FormatStatusLines(ConfigFile));
    }

    internal static void RunWithProvider(Func<string> modulePathProvider)
    {
        bool configEnabled = ModConfig.IsEnabledInFile(ConfigFile);
        bool moduleActive = ModuleHelper.IsModuleActive(StringTable.Text154());
        // The provider is invoked only when both checks pass, so a costly or failing lookup is
        // skipped in every other case.
        string modulePath = configEnabled && moduleActive ? modulePathProvider() : null;
        string[] lines = ResolverState.FormatActivationLines(configEnabled, moduleActive, modulePath, ConfigFile);
        if (lines != null)
        {
            LogLines(lines);
        }

        // Runs after any logging and takes the config value alone, so an enabled config with an
        // inactive module still sets the flag to true.
        SetActive(configEnabled);
    }

    internal static void RunFallback()
    {
        // Run may already log the status lines before the warning below is considered.
        Run();
        // Either signal on its own is enough to warn, because this path ends by forcing the flag
        // off regardless.
        if (ModConfig.IsEnabledInFile(ConfigFile) || ModuleHelper.IsModuleActive(StringTable.Text154()))
        {
            LogLines(ResolverState.FormatWarningLines(ConfigFile));
        }

        // Forces the flag off whatever the config file says, unlike RunWithProvider.
        SetActive(false);
    }

    internal static void ReportModulePath(string modulePath)
    {
        // A null result means no mismatch for the current flag and path, so nothing is logged.
        string resolved = SaveModulePreflight.FindWarSailsMismatch(ResolverState.WarSailsOn, modulePath);
        if (resolved == null)
        {
            return;
        }

        LogWriter.Create().LogModulePath(modulePath, resolved);
    }

    private static void LogLines(string[] lines)
    {
        LogWriter.Create().LogModules(lines);
    }

    private static void SetActive(bool active)
    {
        ResolverState.SetWarSailsOn(active);
        // Echoes the chosen state and the config file path to standard output directly, outside
        // the LogWriter format.
        Console.WriteLine($"{StringTable.GetString800()}{(active ? StringTable.GetString802() : StringTable.GetString801())}{StringTable.Text097()}{ConfigFile}{StringTable.Text068()}");
    }
}

/// <summary>
/// Takes its three sinks as delegates so output, error text and exit handling can be replaced;
/// Create wires them to the console and ExitScheduler.Shutdown.
/// </summary>
internal sealed class LogWriter
{
    private readonly Action<string> output;
    private readonly Action<string> error;
    private readonly Action<int> exit;

    internal LogWriter(Action<string> output, Action<string> error, Action<int> exit)
    {
        this.output = output;
        this.error = error;
        this.exit = exit;
    }

    internal static LogWriter Create()
    {
        // Standard output goes through JsonFormatter's wrapper, while error lines are written to
        // standard error unwrapped.
        return new LogWriter(JsonFormatter.ToLineAction(Console.Out), Console.Error.WriteLine, ExitScheduler.Shutdown);
    }

    internal void LogModulePath(string modulePath, string resolved)
    {
        // Only the file name without extension is reported; a null path becomes an empty string,
        // so the detail field is empty rather than failing.
        Emit(StringTable.GetString803(), Path.GetFileNameWithoutExtension(modulePath ?? string.Empty), new[] { StringTable.GetString788() + resolved }, ModConfig.ModulePathExitCode);
    }

    internal void LogModules(string[] lines)
    {
        Emit(StringTable.GetString804(), string.Empty, lines, ModConfig.ModulesExitCode);
    }

    /// <summary>
    /// Order matters: the JSON record is emitted first, then each line to the error sink, and the
    /// exit action is called last, after all output has been handed over.
    /// </summary>
    private void Emit(string kind, string detail, string[] lines, int exitCode)
    {
        output(JsonFormatter.BuildPairJson(kind, detail));
        foreach (string line in lines)
        {
            error(line);
        }

        exit(exitCode);
    }
}

internal static class ModConfig
{
    internal const string NavalDlcName = "NavalDLC";
    internal const int ModulesExitCode = 10;
    internal const int ModulePathExitCode = 9;

    /// <summary>
    /// Accepts comments and trailing commas so hand-edited config files still parse instead of
    /// reading as disabled.
    /// </summary>
    private static readonly JsonDocumentOptions Options = new JsonDocumentOptions
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    internal static string GetConfigFile(string userDir)
    {
        return Path.Combine(BannerlordUserData.ResolveModConfigDir(userDir), StringTable.Text293());
    }

    /// <summary>
    /// A missing file, or one that cannot be read for I/O or permission reasons, counts as
    /// disabled; other exception types propagate.
    /// </summary>
    internal static bool IsEnabledInFile(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }

        try
        {
            return IsEnabledInJson(File.ReadAllText(path));
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return false;
        }
    }

    internal static bool IsEnabledInJson(string json)
    {
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json, Options))
            {
                // The flag is nested one level down: a top-level object property, then a property
                // inside it, both matched case-insensitively.
                if (!TryGetProperty(document.RootElement, StringTable.GetString805(), out JsonElement modOptions))
                {
                    return false;
                }

                if (!TryGetProperty(modOptions, StringTable.GetString806(), out JsonElement warSails))
                {
                    return false;
                }

                return IsTruthy(warSails);
            }
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Treats true, a string that bool.TryParse reads as true (e.g. " TRUE " after trimming), or
    /// any non-zero number (e.g. 0.5) as on; "yes", 0, null, false, objects and arrays are off.
    /// </summary>
    private static bool IsTruthy(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.True:
                return true;
            case JsonValueKind.String:
                return bool.TryParse(element.GetString()?.Trim(), out bool parsed) && parsed;
            case JsonValueKind.Number:
                return element.TryGetDouble(out double number) && number != 0d;
            default:
                return false;
        }
    }

    internal static bool ContainsWarSails(IEnumerable<string> modules)
    {
        if (modules == null)
        {
            return false;
        }

        // Entries are trimmed and compared case-insensitively; null entries yield null and never
        // match.
        return modules.Any(module => string.Equals(module?.Trim(), StringTable.Text154(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the first property whose name matches ignoring case; a non-object element yields
    /// false with value left at default.
    /// </summary>
    private static bool TryGetProperty(JsonElement element, string name, out JsonElement value)
    {
        value = default;
        if (element.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (property.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Maps a module name to a validated file path, trying a special directory for one name, then the
/// base directory, then the naval directory when its flag delegate allows.
/// </summary>
internal sealed class ModPathResolver
{
    internal const int MaxModuleNameLength = 128;
    internal const string EarlyResolverInstalledKey = "BannerlordCoop.DedicatedServer.EarlyResolverInstalled";
    internal const string WarSailsOnKey = "BannerlordCoop.DedicatedServer.WarSailsOn";

    private readonly ISet<string> excludedModules;
    private readonly IValidator checker;
    private readonly string specialDirectory;
    private readonly string navalDirectory;
    private readonly Func<bool> useNavalDirectory;
    private readonly string baseDirectory;

    /// <summary>
    /// With no naval directory and a delegate that always returns false, the naval fallback is
    /// never tried.
    /// </summary>
    internal ModPathResolver(string baseDirectory, string specialDirectory, ISet<string> excludedModules, IValidator checker)
        : this(baseDirectory, specialDirectory, excludedModules, checker, null, () => false)
    {
    }

    internal ModPathResolver(string baseDirectory, string specialDirectory, ISet<string> excludedModules, IValidator checker, string navalDirectory, Func<bool> useNavalDirectory)
    {
        this.baseDirectory = baseDirectory;
        this.specialDirectory = specialDirectory;
        this.excludedModules = excludedModules;
        this.checker = checker;
        this.navalDirectory = navalDirectory;
        this.useNavalDirectory = useNavalDirectory;
    }

    internal string BaseDirectory => baseDirectory;

    /// <summary>
    /// The exclusion list comes from AppContext data; a missing or non-string value gives an empty
    /// set.
    /// </summary>
    internal static ModPathResolver CreateFor(string root)
    {
        return new ModPathResolver(
            BuildDefaultPath(root, StringTable.CachedString517()),
            BuildDefaultPath(root, StringTable.GetString823()),
            ParseExcludedModules(AppContext.GetData(StringTable.GetString824()) as string),
            PlatformFactory.CreateChecker(),
            BuildDefaultPath(root, StringTable.Text154()),
            IsSessionFlagSet);
    }

    internal static bool IsSessionFlagSet()
    {
        return AppDomain.CurrentDomain.GetData(StringTable.GetString784()) is bool flag && flag;
    }

    /// <summary>
    /// Order of checks: name rules, exclusions, the special directory for the one matching name,
    /// the base directory, then the naval directory.
    /// </summary>
    internal string Resolve(string moduleName)
    {
        if (!IsValidModuleName(moduleName))
        {
            return null;
        }

        if (excludedModules.Contains(moduleName))
        {
            return null;
        }

        if (string.Equals(moduleName, StringTable.GetString823(), StringComparison.OrdinalIgnoreCase))
        {
            string special = FindFile(specialDirectory, moduleName);
            if (special != null)
            {
                return special;
            }
        }

        string path = FindFile(BaseDirectory, moduleName);
        // A base-directory hit wins even when the flag is on; the naval directory is only
        // consulted after a miss with the flag on.
        if (path != null || !useNavalDirectory())
        {
            return path;
        }

        return FindFile(navalDirectory, moduleName);
    }

    /// <summary>
    /// A null or empty directory yields null, which is how the two-argument constructor disables
    /// the naval lookup.
    /// </summary>
    private string FindFile(string directory, string moduleName)
    {
        if (string.IsNullOrEmpty(directory))
        {
            return null;
        }

        // The name has already passed IsValidModuleName, which admits no separator characters, so
        // the combined path stays directly inside the directory.
        string path = Path.Combine(directory, moduleName + StringTable.Text310());
        if (!checker.Validate(path))
        {
            return null;
        }

        return path;
    }

    internal static bool IsValidModuleName(string moduleName)
    {
        // The leading-dot ban rejects "." and ".." as well as hidden names; "a..b" still passes
        // because dots are only banned in first position.
        return NameValidator.IsValidName(moduleName, MaxModuleNameLength) && moduleName[0] != '.';
    }

    /// <summary>
    /// Splits on the platform path separator and keeps each entry's file name without extension; on
    /// Linux "/x/Foo.dll:Bar" gives {Foo, Bar}, matched case-insensitively.
    /// </summary>
    internal static ISet<string> ParseExcludedModules(string value)
    {
        HashSet<string> excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(value))
        {
            return excluded;
        }

        foreach (string entry in value.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            string name = Path.GetFileNameWithoutExtension(entry);
            if (!string.IsNullOrEmpty(name))
            {
                excluded.Add(name);
            }
        }

        return excluded;
    }

    internal static string BuildDefaultPath(string root, string moduleName)
    {
        string rootName = new DirectoryInfo(root).Name;
        // GetFullPath normalizes the combined segments into an absolute path; the root's own last
        // segment is appended at the end.
        return Path.GetFullPath(Path.Combine(root, StringTable.Text142(), StringTable.Text142(), StringTable.Text143(), moduleName, StringTable.GetString825(), rootName));
    }
}

internal static class PlatformFactory
{
    internal static IValidator CreateChecker()
    {
        // Every platform other than Linux on x64 gets the generic checker.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.ProcessArchitecture != Architecture.X64)
        {
            return new GenericFileChecker();
        }

        return new LinuxFileChecker();
    }
}

internal static class NameValidator
{
    /// <summary>
    /// Allows only ASCII letters, digits, underscore, dot and hyphen; length 128 passes a limit of
    /// 128, length 129 fails, and null or empty fails.
    /// </summary>
    internal static bool IsValidName(string name, int maxLength)
    {
        if (string.IsNullOrEmpty(name) || name.Length > maxLength)
        {
            return false;
        }

        foreach (char c in name)
        {
            bool allowed = (c >= 'A' && c <= 'Z')
                || (c >= 'a' && c <= 'z')
                || (c >= '0' && c <= '9')
                || c == '_'
                || c == '.'
                || c == '-';
            if (!allowed)
            {
                return false;
            }
        }

        return true;
    }
}
