using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreVan;

/// <summary>
/// What the coop assembly needs from Co-op, checked by shape instead of by assembly version.
/// </summary>
public sealed class CoopProbeResult
{
    public CoopProbeResult(bool ready, bool notLoadedYet, IReadOnlyList<string> missing)
    {
        (Ready, NotLoadedYet, Missing) = (ready, notLoadedYet, missing);
    }

    /// <summary>
    /// Check sets this exactly when Missing is empty.
    /// </summary>
    public bool Ready { get; }

    /// <summary>Coop's Common assembly is not loaded yet, so the check has to be tried again.</summary>
    public bool NotLoadedYet { get; }

    public IReadOnlyList<string> Missing { get; }

    public string Describe() => this switch
    {
        { Ready: true } => "Coop types found",
        _ => "missing " + string.Join(", ", Missing),
    };
}

/// <summary>
/// Checks the Co-op types the coop assembly was built against by their shape instead of trusting a
/// version number, and stays out of the way when Modder Lords is installed, since it syncs the mod
/// settings itself.
/// </summary>
public static class CoopProbe
{
    public const string AssemblyFileName = "GarreVan.Coop.dll";

    /// <param name="find">Looks a type up by assembly and type name across the whole domain.</param>
    public static CoopProbeResult Check(bool client, Func<string, string, Type?> find)
    {
        var missing = new List<string>();
        var message = find("Common", "Common.Messaging.IHandler");
        var broker = find("Common", "Common.Messaging.IMessageBroker");

        // Neither type is there yet: Common is still loading, so the check has to be tried again.
        if (message is null && broker is null)
        {
            // A single absent messaging type is a shape failure and is listed below with
            // NotLoadedYet false. Only both being absent counts as not loaded yet.
            return new CoopProbeResult(false, true, new[] { "Coop's Common assembly" });
        }

        if (message is null)
        {
            missing.Add("IHandler");
        }

        if (broker is null)
        {
            missing.Add("IMessageBroker");
        }
        else
        {
            // HasMethod matches by name and parameter count only, so any one-parameter overload
            // passes and parameter types are not checked.
            if (!HasMethod(broker, "Subscribe", 1))
            {
                missing.Add("IMessageBroker.Subscribe");
            }

            if (!HasMethod(broker, "Unsubscribe", 1))
            {
                missing.Add("IMessageBroker.Unsubscribe");
            }
        }

        // `1 is the reflection name of the open generic with one type parameter, so this finds
        // MessagePayload<T> itself and looks its properties up by name.
        var payload = find("Common", "Common.Messaging.MessagePayload`1");
        if (payload is null)
        {
            missing.Add("MessagePayload<T>");
        }
        else
        {
            if (payload.GetProperty("What") is null)
            {
                missing.Add("MessagePayload.What");
            }

            if (payload.GetProperty("Who") is null)
            {
                missing.Add("MessagePayload.Who");
            }
        }

        var network = find("Common", "Common.Network.INetwork");
        if (network is null)
        {
            missing.Add("INetwork");
        }
        else
        {
            if (!HasMethod(network, "Send", 2))
            {
                missing.Add("INetwork.Send");
            }

            if (!HasMethod(network, "SendAll", 1))
            {
                missing.Add("INetwork.SendAll");
            }
        }

        if (find("Common", "Common.Messaging.ICommand") is null)
        {
            missing.Add("ICommand");
        }

        // IsServer must be a public static property. An instance property and a missing
        // ModInformation type both end up reported here.
        if (find("Common", "Common.ModInformation")?.GetProperty("IsServer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public) is null)
        {
            missing.Add("ModInformation.IsServer");
        }

        if (find("LiteNetLib", "LiteNetLib.NetPeer") is null)
        {
            missing.Add("NetPeer");
        }

        // protobuf-net's attribute is looked for under both assembly names, so either package
        // layout passes.
        if (find("protobuf-net.Core", "ProtoBuf.ProtoContractAttribute") is null && find("protobuf-net", "ProtoBuf.ProtoContractAttribute") is null)
        {
            missing.Add("ProtoContract");
        }

        if (find("Coop.Core", "Coop.Core.Server.Connections.Messages.NetworkModuleVersionsValidated") is null)
        {
            missing.Add("NetworkModuleVersionsValidated");
        }

        // Each side checks only the Coop module it runs, so a client never needs ServerModule and
        // a server never needs ClientModule.
        if (client)
        {
            if (find("Coop.Core", "Coop.Core.Client.ClientModule") is null)
            {
                missing.Add("Coop.Core.Client.ClientModule");
            }

            if (find("GameInterface", "GameInterface.Services.GameState.Messages.CampaignReady") is null)
            {
                missing.Add("CampaignReady");
            }
        }
        else if (find("Coop.Core", "Coop.Core.Server.ServerModule") is null)
        {
            missing.Add("Coop.Core.Server.ServerModule");
        }

        return new CoopProbeResult(missing.Count == 0, false, missing);
    }

    /// <summary>
    /// ModderLords.Compat names its assemblies ModderLords.CompatSync and ModderLords.CompatSync.Coop.
    /// Assemblies that can't be inspected count as not loaded.
    /// </summary>
    public static bool ModderLordsLoaded() =>
        ModderLordsLoaded(AppDomain.CurrentDomain.GetAssemblies().Select(SafeName));

    /// <summary>
    /// Names compare case-insensitively here, while FindLoaded matches case-sensitively. Null
    /// names, from dynamic or unreadable assemblies, never match.
    /// </summary>
    public static bool ModderLordsLoaded(IEnumerable<string?> assemblyNames) =>
        assemblyNames.Any(n => string.Equals(n, "ModderLords.CompatSync", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "ModderLords.CompatSync.Coop", StringComparison.OrdinalIgnoreCase));

    private static string? SafeName(System.Reflection.Assembly assembly)
    {
        try
        {
            // A dynamic assembly gives null, the same as one that throws, so it never counts as
            // ModderLords.
            return assembly.IsDynamic ? null : assembly.GetName().Name;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Find a type by loaded assembly name across the whole domain.</summary>
    public static Type? FindLoaded(string assemblyName, string typeName)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.IsDynamic)
            {
                continue;
            }

            string? name;
            try
            {
                name = assembly.GetName().Name;
            }
            catch (Exception)
            {
                continue;
            }

            // Several loaded assemblies can share a name. When one lacks the type the loop moves
            // on to the next, and the first hit wins.
            if (!string.Equals(name, assemblyName, StringComparison.Ordinal))
            {
                continue;
            }

            try
            {
                var type = assembly.GetType(typeName, throwOnError: false);
                if (type is not null)
                {
                    return type;
                }
            }
            catch (Exception)
            {
                /* assembly we can't inspect */
            }
        }

        return null;
    }

    private static bool HasMethod(Type type, string name, int parameters) =>
        AllMethods(type).Any(m => m.Name == name && m.GetParameters().Length == parameters);

    // Interfaces don't include methods from interfaces they extend when reflecting directly.
    private static IEnumerable<System.Reflection.MethodInfo> AllMethods(Type type) =>
        type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()).SelectMany(t => t.GetMethods()) : type.GetMethods();
}
