/*
 * Uses Harmony to wrap the non-generic WeakDelegate.Invoke, logging to the console the target's
 * declaring type and method name before and after each call. Logging begins only once Apply has
 * patched the method.
 */
using System;
using System.Linq;
using System.Reflection;
using Common.Messaging;
using HarmonyLib;

namespace DedicatedServer;

internal static class PublishTracePatch
{
    public static void Apply(Harmony harmony)
    {
        // First throws if no non-generic Invoke exists; if there are several, only the first one
        // listed is patched.
        var method = typeof(WeakDelegate)
            .GetMethods()
            .First(m =>
                m.Name == nameof(WeakDelegate.Invoke)
                && !m.IsGenericMethod
            );

        harmony.Patch(
            method,
            prefix: new HarmonyMethod(typeof(PublishTracePatch), nameof(InvokePrefix)),
            postfix: new HarmonyMethod(typeof(PublishTracePatch), nameof(InvokePostfix))
        );

        Console.WriteLine("[PublishTracePatch] WeakDelegate.Invoke hooked");
    }

    /// <summary>
    /// Harmony binds __instance by name. Flush pushes the start line out before the call runs.
    /// </summary>
    private static void InvokePrefix(WeakDelegate __instance)
    {
        Console.WriteLine(
            $"[INVOKE START] {Describe(__instance)}"
        );
        Console.Out.Flush();
    }

    /// <summary>
    /// A plain postfix is skipped when Invoke throws, so a START line with no matching END points
    /// to an exception or a call that never returned.
    /// </summary>
    private static void InvokePostfix(WeakDelegate __instance)
    {
        Console.WriteLine(
            $"[INVOKE END] {Describe(__instance)}"
        );
    }

    /// <summary>
    /// Any exception while reading Method becomes a placeholder naming the exception type, so
    /// logging does not break the call.
    /// </summary>
    private static string Describe(WeakDelegate weakDelegate)
    {
        try
        {
            var method = weakDelegate.Method;
            return $"{method.DeclaringType?.FullName}.{method.Name}";
        }
        catch (Exception ex)
        {
            return $"<unknown:{ex.GetType().Name}>";
        }
    }
}
