/*
 * Loads the separate coop assembly once Co-op's types are present, then drives its Tick method
 * every frame. Until loading has finished, Tick passes its frame time to TryLoad. TryLoad steps
 * aside when ModderLords is loaded and waits up to 60 seconds for CoopProbe to pass. It then loads
 * the dll, calls the start method and keeps its Tick method. UseTick puts a delegate in place of
 * that method and also marks loading as finished.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace GarreVan;

/// <summary>
/// Loads GarreVan.Coop.dll at runtime and calls its start method.
/// Must survive the mod missing, the coop bin missing, or Coop not being installed at all.
/// </summary>
public sealed class SettingsSyncLoader
{
    public const int MaxFailuresInARow = 5;

    private const float GiveUpAfterSeconds = 60f;

    private readonly bool _client;
    private readonly string _binFolder;
    private readonly string _moduleFolder;
    private readonly Action<string> _log;
    private readonly string _startMethod;
    private readonly string _name;

    private bool _done;
    private float _waited;
    private MethodInfo? _tick;
    private Assembly? _assembly;
    private int _failures;
    private Action<float>? _tickAction;

    public SettingsSyncLoader(bool client, string binFolder, string moduleFolder, Action<string> log, string startMethod = "Start")
    {
        _startMethod = startMethod;
        _name = startMethod == "StartWarOnly" ? "War of the Ring sync" : "Settings sync";
        _client = client;
        _binFolder = binFolder;
        _moduleFolder = moduleFolder;
        _log = log;
    }

    public bool Active => _tick is not null;

    /// <summary>An entry point by name on the loaded coop assembly, or null when nothing is loaded.</summary>
    public MethodInfo? Entry(string typeName, string methodName)
    {
        try
        {
            // Checking _tick means nothing is returned until start has succeeded; any reflection
            // error here gives null.
            return _tick is null ? null : _assembly?.GetType(typeName, throwOnError: false)?.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <param name="waited">Real seconds since the last call, used to time out a wait for Coop.</param>
    public void TryLoad(float waited = 0f)
    {
        if (_done)
        {
            return;
        }

        // Time adds up across calls. With half-second ticks, the 120th failing probe reaches 60
        // seconds and gives up for good.
        _waited += waited;

        try
        {
            if (CoopProbe.ModderLordsLoaded())
            {
                _done = true;
                _log(_name + " is off here: ModderLords.Compat is loaded and syncs the mod settings itself.");
                return;
            }

            var probe = CoopProbe.Check(_client, CoopProbe.FindLoaded);
            if (!probe.Ready)
            {
                // Common may still be loading: keep waiting for it. Any other missing shape waits the
                // same way, so a dependency that resolves late is not locked out permanently.
                if (_waited < GiveUpAfterSeconds)
                {
                    return;
                }

                _done = true;
                _log(_name + " disabled: " + probe.Describe() + ".");
                return;
            }

            // Marked done before the load is tried, so a missing dll, a missing entry point or an
            // exception is logged once rather than retried every tick.
            _done = true;

            var dllPath = Path.Combine(_binFolder, CoopProbe.AssemblyFileName);
            if (!File.Exists(dllPath))
            {
                _log(_name + " disabled: " + CoopProbe.AssemblyFileName + " is missing next to the module.");
                return;
            }

            var assembly = Assembly.LoadFrom(dllPath);
            // GetTypes throws when a type cannot load, so a broken dependency surfaces here inside
            // the try instead of later in start or Tick.
            assembly.GetTypes();

            var entryType = assembly.GetType(_client ? "GarreVan.ClientSync" : "GarreVan.ServerSync", throwOnError: false);
            var start = entryType?.GetMethod(_startMethod, BindingFlags.Public | BindingFlags.Static);
            var tick = entryType?.GetMethod("Tick", BindingFlags.Public | BindingFlags.Static);

            if (start is null || tick is null)
            {
                _log(_name + " disabled: " + CoopProbe.AssemblyFileName + " has no entry point.");
                return;
            }

            // _tick and _assembly are set only after start returns, so if start throws, Active
            // stays false and Entry keeps returning null.
            start.Invoke(null, new object[] { _log, _moduleFolder });
            _tick = tick;
            _assembly = assembly;
        }
        catch (Exception ex)
        {
            _done = true;
            _tick = null;
            // Invoke wraps the start method's exception, so the inner one is unwrapped to log the
            // real cause.
            var inner = ex is TargetInvocationException tie && tie.InnerException is not null ? tie.InnerException : ex;
            _log(_name + " disabled: " + inner.GetType().Name + ": " + inner.Message);
        }
    }

    public void Tick(float dt)
    {
        if (!_done)
        {
            TryLoad(dt);
            return;
        }

        // A delegate given through UseTick takes precedence over the reflected Tick method.
        var tick = _tickAction ?? (_tick is null ? null : new Action<float>(delta => _tick.Invoke(null, new object[] { delta })));
        if (tick is null)
        {
            return;
        }

        try
        {
            tick(dt);
            // Only failures in a row count. For example, fail, fail, success, then four failures
            // brings the count to four, so the tick is not stopped.
            _failures = 0;
        }
        catch (Exception ex)
        {
            var inner = ex is TargetInvocationException tie && tie.InnerException is not null ? tie.InnerException : ex;
            // On the fifth consecutive failure both tick sources are cleared, and every later Tick
            // returns early.
            if (++_failures >= MaxFailuresInARow)
            {
                _tick = null;
                _tickAction = null;
                _log(_name + " stopped after " + MaxFailuresInARow.ToString(CultureInfo.InvariantCulture) + " failures in a row: " + inner.GetType().Name + ": " + inner.Message);
                return;
            }

            _log(_name + ": a tick failed (" + _failures.ToString(CultureInfo.InvariantCulture) + " in a row): " + inner.GetType().Name + ": " + inner.Message);
        }
    }

    internal void UseTick(Action<float>? tick)
    {
        // Setting _done keeps TryLoad from ever running, so a supplied delegate is not replaced by
        // a later load.
        _done = true;
        _tickAction = tick;
    }

    /// <summary>
    /// Unlike Active, this also counts a delegate supplied through UseTick.
    /// </summary>
    public bool Running => _tick is not null || _tickAction is not null;
}
