/*
 * Builds a DispatchProxy for an interface type given at runtime and routes its three handled
 * method names to a NavalPathGraph for path lookup, map projection and tolerance. CreateForScene
 * throws when the interface exposes any other method name, then attaches the graph right after
 * construction, before the proxy is returned.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using App;
using HarmonyLib;
using Steamworks;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace DedicatedServer;

public class NavalMapSceneWrapperProxy : DispatchProxy
{
    private static readonly string[] s_ignoredForScaleProtocol =
    {
        "AddScaleTransformation",
        "ResetScale",
        "ApplyStateToEntities"
    };
    private NavalPathGraph wrapper = null!;

    internal static object CreateForScene(Type parentType, NavalPathGraph wrapperInstance)
    {
        string[] missingMethods = parentType.GetMethods()
            .Select(method => method.Name)
            .Where(name => !s_ignoredForScaleProtocol.Contains(name))
            .ToArray();
        if (missingMethods.Length > 0)
        {
            throw new InvalidOperationException(parentType.FullName
                + " changed after NavalMapSceneWrapperPatch installed fixed-radix XYZ scale dispatch; missing passthrough methods: "
                + string.Join(", ", missingMethods));
        }
        // Create<T, TProxy> is found by reflection and closed over parentType, since the interface
        // is only known as a Type here.
        var method = typeof(DispatchProxy).GetMethods().Single(m => m.Name == nameof(DispatchProxy.Create) && m.IsGenericMethodDefinition);
        var proxy = (NavalMapSceneWrapperProxy)method.MakeGenericMethod(parentType, typeof(NavalMapSceneWrapperProxy)).Invoke(null, null)!;
        proxy.wrapper = wrapperInstance;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        string name = targetMethod!.Name;
        if (name == "AddScaleTransformation")
        {
            // Arguments are cast without checks, so arguments of other types fail with an invalid
            // cast.
            return wrapper.GetPathPoints((string)args![0]!);
        }
        if (name == "ResetScale")
        {
            return wrapper.ProjectToMap((Vec2)args![0]!);
        }
        if (name == "ApplyStateToEntities")
        {
            wrapper.ApplyTolerance((float)args![0]!);
            return null;
        }
        throw new NotSupportedException("Unexpected NavalMapSceneWrapper XYZ scale dispatch: " + targetMethod.Name);
    }
}
