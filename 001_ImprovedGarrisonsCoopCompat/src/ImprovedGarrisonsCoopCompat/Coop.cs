/*
 * Reaches a co-op mod's services purely through reflection, looking up types and methods by name
 * at run time. Resolve pulls a service from a static container by interface name, and Methods
 * lists that service's public instance methods. ClanOf asks the player manager for a peer's
 * player, reads its ClanId and turns it into a Clan through FindClan. Reply hands a text to a
 * bridge's static Ack method with a fixed colour and swallows any failure. A missing type or
 * method yields null, false or a ClanLookup value rather than an exception.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TaleWorlds.CampaignSystem;

namespace ImprovedGarrisonsCoopCompat
{
    internal static class Coop
    {
        private const uint Red = 0xFFD32F2Cu;

        /// <summary>
        /// Prefers a writable property, then falls back to a field of the same name; a read-only
        /// property with no matching field returns false.
        /// </summary>
        public static bool SetMember(object target, string name, object value)
        {
            var t = target.GetType();
            var p = AccessTools.Property(t, name);
            if (p != null && p.CanWrite) { p.SetValue(target, value); return true; }
            var f = AccessTools.Field(t, name);
            if (f == null) return false;
            f.SetValue(target, value);
            return true;
        }
        /// <summary>
        /// A property wins even when it is read-only, and null comes back when neither a property
        /// nor a field exists.
        /// </summary>
        public static object Member(object target, string name)
        {
            var t = target.GetType();
            var p = AccessTools.Property(t, name);
            if (p != null) return p.GetValue(target);
            return AccessTools.Field(t, name)?.GetValue(target);
        }
        public static ClanLookup ClanOf(object peer, out Clan clan)
        {
            clan = null;
            var manager = Resolve("GameInterface.Services.Players.IPlayerManager");
            // Unreachable means the co-op service or its method is missing; NoClan means the
            // service answered but no clan matched.
            if (manager == null) return ClanLookup.Unreachable;
            var method = Methods(manager).FirstOrDefault(m => m.Name == "TryGetPlayer" && m.GetParameters()?.Length == 2
                && m.GetParameters()[0].ParameterType.FullName == "LiteNetLib.NetPeer" && m.GetParameters()[1].ParameterType.IsByRef);
            if (method == null) return ClanLookup.Unreachable;
            if (peer == null || !method.GetParameters()[0].ParameterType.IsInstanceOfType(peer)) return ClanLookup.NoClan;
            // After Invoke, the second slot holds the out parameter's value.
            var arg = new object[] { peer, null };
            if ((!(method.Invoke(manager, arg) is bool ok) || !ok) || arg[1] == null) return ClanLookup.NoClan;
            var clanId = Member(arg[1], "ClanId") as string;
            if (string.IsNullOrEmpty(clanId)) return ClanLookup.NoClan;
            clan = FindClan(clanId);
            return clan == null ? ClanLookup.NoClan : ClanLookup.Found;
        }

        private static Clan FindClan(string clanId)
        {
            var objects = Resolve("GameInterface.Services.ObjectManager.IObjectManager");
            if (objects != null)
            {
                var method = Methods(objects).FirstOrDefault(m => m.Name == "TryGetObject" && m.IsGenericMethodDefinition
                    && m.GetParameters() is ParameterInfo[] ps && ps.Length == 2 && ps[0].ParameterType == typeof(string));
                if (method != null)
                {
                    var arg = new object[] { clanId, null };
                    if (method.MakeGenericMethod(typeof(Clan)).Invoke(objects, arg) is bool ok && ok && arg[1] is Clan clan) return clan;
                }
            }
            // Scans all campaign clans by StringId when the object manager is absent, lacks the
            // method or fails to find the clan.
            return Clan.All.FirstOrDefault(clan => clan.StringId == clanId);
        }
        public static void Reply(object peer, string text)
        {
            try
            {
                var tcp = AccessTools.TypeByName("CoopModPatch.Adapters.ImprovedGarrisons.IGBridge");
                var ack = tcp == null ? null : AccessTools.GetDeclaredMethods(tcp).FirstOrDefault(m => m.Name == "Ack" && m.IsStatic
                    && m.GetParameters() is ParameterInfo[] ps && ps.Length == 3 && ps[1].ParameterType == typeof(string) && ps[2].ParameterType == typeof(uint));
                ack?.Invoke(null, new object[] { peer, text, Red });
            }
            catch { }
        }

        /// <summary>
        /// Interfaces come before the concrete type, so callers using FirstOrDefault take an
        /// interface declaration first.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<MethodInfo> Methods(object service) =>
            service.GetType().GetInterfaces().Append(service.GetType()).SelectMany(type => type.GetMethods(BindingFlags.Instance | BindingFlags.Public));

        private static object Resolve(string interfaceName)
        {
            var provider = AccessTools.TypeByName("GameInterface.ContainerProvider");
            var serviceInterface = AccessTools.TypeByName(interfaceName);
            var tryResolve = provider?.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "TryResolve" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1);
            if (tryResolve == null || serviceInterface == null) return null;
            // TryResolve's single out parameter lands in arg[0]; a false result yields null.
            var arg = new object[1];
            return tryResolve.MakeGenericMethod(serviceInterface).Invoke(null, arg) is bool ok && ok ? arg[0] : null;
        }
    }

    internal enum ClanLookup
    {
        Found = 0,
        NoClan = 1,
        Unreachable = 2,
    }
}
