/*
 * Uses Harmony to attach console tracing to game-loop and MobileParty methods, which are looked up
 * by type and method names from the string table. Apply makes one prefix-only patch with its own
 * handler, gives every RecoveryPoints pair one shared prefix through Crumb, and gives each listed
 * MobileParty method both a prefix and a postfix. Each handler prints the method it saw and
 * flushes standard output at once. A name that does not resolve, or a patch that throws, is logged
 * and skipped, so the remaining targets are still patched. The static _frame counter is the only
 * state kept between calls.
 */
using System;
using System.Reflection;
using App.Localization;
using HarmonyLib;
using TaleWorlds.CampaignSystem.Party;

namespace DedicatedServer;

/// <summary>
/// Diagnostic-only instrumentation for the headless tick.
/// Patches breadcrumb prefixes onto the game loop and party methods and prints how far the tick
/// gets, so the last phase reached before the loop died can be seen.
/// </summary>
internal static class TickTracePatch
{
    /// <summary>
    /// Advanced only by FramePrefix; it starts at zero and is pre-incremented, so the first traced
    /// frame prints 1.
    /// </summary>
    private static int _frame;

    /// <summary>
    /// Type name and method name pairs, all patched by Apply through Crumb with the same prefix
    /// name; several pairs share a type name.
    /// </summary>
    private static readonly (string typeName, string methodName)[] RecoveryPoints =
    {
        (StringTable.Text018(), StringTable.Text019()),
        (StringTable.Text018(), StringTable.Text020()),
        (StringTable.Text021(), StringTable.Text022()),
        (StringTable.Text015(), StringTable.Text023()),
        (StringTable.Text015(), StringTable.Text024()),
        (StringTable.Text025(), StringTable.Text026()),
        (StringTable.Text025(), StringTable.Text027()),
        (StringTable.Text025(), StringTable.Text028()),
        (StringTable.Text025(), StringTable.Text029()),
        (StringTable.Text030(), StringTable.Text022()),
        (StringTable.Text031(), StringTable.Text026()),
        (StringTable.Text031(), StringTable.Text022()),
        (StringTable.Text031(), StringTable.Text032()),
        (StringTable.Text025(), StringTable.Text022()),
        (StringTable.Text033(), StringTable.Text022()),
        (StringTable.Text034(), StringTable.Text016()),
        (StringTable.Text034(), StringTable.Text035()),
        (StringTable.Text034(), StringTable.Text036()),
        (StringTable.Text034(), StringTable.Text037()),
        (StringTable.Text038(), StringTable.Text022()),
        (StringTable.Text039(), StringTable.Text040()),
        (StringTable.Text041(), StringTable.Text022()),
        (StringTable.Text031(), StringTable.Text042()),
        (StringTable.Text031(), StringTable.Text043()),
        (StringTable.Text031(), StringTable.Text044()),
        (StringTable.Text031(), StringTable.Text045()),
        (StringTable.Text031(), StringTable.Text046()),
        (StringTable.Text031(), StringTable.Text047()),
        (StringTable.Text031(), StringTable.Text048()),
        (StringTable.Text031(), StringTable.Text049()),
        (StringTable.Text031(), StringTable.Text050()),
        (StringTable.Text031(), StringTable.Text051()),
        (StringTable.Text031(), StringTable.Text052()),
        (StringTable.Text031(), StringTable.Text053())
    };

    /// <summary>
    /// Each target is patched on its own: Crumb and the loop below both catch their exceptions, so
    /// one failure never stops the rest. The closing line prints after all attempts, however many
    /// succeeded.
    /// </summary>
    public static void Apply(Harmony harmony)
    {
        Crumb(harmony, StringTable.Text015(), StringTable.Text016(), StringTable.Text017());

        foreach (var (typeName, methodName) in RecoveryPoints)
            Crumb(harmony, typeName, methodName, StringTable.Text054());

        var postfixMethodNames = new[] { StringTable.Text055(), StringTable.Text056(), StringTable.Text057(), StringTable.Text058(), StringTable.Text059() };
        foreach (var methodName in postfixMethodNames)
        {
            try
            {
                // The type is resolved inside the try for every method name, so any exception from
                // the lookup is reported against that method name.
                var mobilePartyType = AccessTools.TypeByName(StringTable.Text060());
                var method = AccessTools.Method(mobilePartyType, methodName);
                // A method that does not resolve is logged and skipped, leaving no patch for that
                // name.
                if (method == null) { Console.WriteLine($"{StringTable.Text061()}{methodName}{StringTable.Text062()}"); continue; }
                harmony.Patch(method,
                    prefix: new HarmonyMethod(typeof(TickTracePatch), StringTable.Text063()),
                    postfix: new HarmonyMethod(typeof(TickTracePatch), StringTable.Text064()));
                Console.WriteLine($"{StringTable.Text065()}{methodName}");
            }
            catch (Exception ex) { Console.WriteLine($"{StringTable.Text066()}{methodName}{StringTable.Text067()}{ex.Message}{StringTable.Text068()}"); }
        }
        Console.WriteLine(StringTable.Text069());
    }

    /// <summary>
    /// Resolves the type and method by name and attaches the static method of this class named
    /// prefixName as a prefix. Any lookup or patch exception is caught and logged with the type and
    /// method names.
    /// </summary>
    private static void Crumb(Harmony harmony, string typeName, string methodName, string prefixName)
    {
        try
        {
            var method = AccessTools.Method(AccessTools.TypeByName(typeName), methodName);
            if (method == null) { Console.WriteLine($"{StringTable.Text070()}{typeName}{StringTable.Text009()}{methodName}{StringTable.Text062()}"); return; }
            harmony.Patch(method, prefix: new HarmonyMethod(typeof(TickTracePatch), prefixName));
        }
        catch (Exception ex) { Console.WriteLine($"{StringTable.Text071()}{typeName}{StringTable.Text009()}{methodName}{StringTable.Text067()}{ex.Message}{StringTable.Text068()}"); }
    }

    /// <summary>
    /// Harmony supplies __originalMethod as the patched method. Because the counter is
    /// pre-incremented, the printed number equals the calls so far; for example, the third call
    /// prints 3. Flushing after each line keeps the output even if the process dies right after.
    /// </summary>
    internal static void FramePrefix(MethodBase __originalMethod)
    {
        Console.WriteLine($"{StringTable.Text072()}{++_frame}{StringTable.Text073()}{__originalMethod.DeclaringType?.Name}{StringTable.Text009()}{__originalMethod.Name}");
        Console.Out.Flush();
    }

    /// <summary>
    /// Prints no counter, only the declaring type and method name, then flushes for the same reason
    /// as FramePrefix.
    /// </summary>
    internal static void CrumbPrefix(MethodBase __originalMethod)
    {
        Console.WriteLine($"{StringTable.Text074()}{__originalMethod.DeclaringType?.Name}{StringTable.Text009()}{__originalMethod.Name}");
        Console.Out.Flush();
    }

    /// <summary>
    /// __instance is the party the patched method runs on; when it is null, a placeholder string
    /// replaces its StringId.
    /// </summary>
    internal static void PartyCrumbPrefix(MobileParty __instance, MethodBase __originalMethod)
    {
        Console.WriteLine($"{StringTable.Text075()}{__originalMethod.Name}{StringTable.Text076()}{__instance?.StringId ?? StringTable.Text077()}");
        Console.Out.Flush();
    }

    /// <summary>
    /// Harmony runs a postfix only after the patched method returns normally. An entry line for a
    /// party without a matching exit line therefore marks a call that threw or never returned.
    /// </summary>
    internal static void PartyDonePostfix(MobileParty __instance, MethodBase __originalMethod)
    {
        Console.WriteLine($"{StringTable.Text078()}{__originalMethod.Name}{StringTable.Text076()}{__instance?.StringId ?? StringTable.Text077()}");
        Console.Out.Flush();
    }
}
