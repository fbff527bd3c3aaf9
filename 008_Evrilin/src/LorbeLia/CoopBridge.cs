/*
 * Gets at Coop objects by name through reflection alone. Field is the basic step: handlers are
 * asked for members such as objectManager, playerManager and network, and the managers found that
 * way are searched for TryGetObject, TryGetId or TryGetPeer, whose out values are read back from
 * the argument array after Invoke. Telling a player runs hero id, then controller id from the
 * player list, then network peer, then a chat message sent with SendImmediate. Most lookups give
 * null when something is missing; TellPeer throws instead, and TellController catches and logs
 * that.
 */
using System;
using System.Linq;
using System.Reflection;
using Evrilin.ServerRules;
using HarmonyLib;

namespace LorbeLia
{
    /// <summary>
    /// Reaches into COOP without compiling against its assembly.
    /// </summary>
    internal static class CoopBridge
    {
        /// <summary>
        /// exceptions are swallowed so logging from inside a hook can never throw into the game.
        /// </summary>
        public static void Log(string line)
        {
            try
            {
                Console.WriteLine("[LorbeLia] " + LogLine.Clean(line));
            }
            catch
            {
            }
        }

        /// <summary>
        /// a field is tried before a property of the same name; null when neither exists, while a
        /// null target throws, which the callers catch.
        /// </summary>
        public static object Field(object target, string name)
        {
            Type type = target.GetType();
            FieldInfo field = AccessTools.Field(type, name);
            if (field != null)
            {
                return field.GetValue(target);
            }
            return AccessTools.Property(type, name)?.GetValue(target);
        }
        public static T CoopObject<T>(object handler, string id) where T : class
        {
            // the handler's objectManager member, found by name.
            object manager = Field(handler, "objectManager");
            return manager == null ? null : FromManager<T>(manager, id);
        }

        /// <summary>
        /// Finds a data record by its id, through whatever manager has one ("TryGetObject" has to be
        /// chosen by its key, since the same name means several different things).
        /// </summary>
        public static T FromManager<T>(object manager, string id) where T : class
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            // interfaces are searched before the concrete type, and the first generic TryGetObject
            // taking a string and one more parameter is used.
            MethodInfo method = manager.GetType().GetInterfaces().Concat(new[] { manager.GetType() })
                .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                .FirstOrDefault(m => m.Name == "TryGetObject" && m.IsGenericMethodDefinition
                    && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType == typeof(string));
            if (method == null)
            {
                return null;
            }
            object[] arguments = { id, null };
            // reflection writes the out value back into arguments[1], which is used only when the
            // call returned true and the value is a T.
            object result = method.MakeGenericMethod(typeof(T)).Invoke(manager, arguments);
            return result is bool found && found ? arguments[1] as T : null;
        }

        /// <summary>
        /// The id a record already has, through the manager's id lookup that takes the
        /// record and hands back the string.
        /// </summary>
        public static string CoopId(object handler, object obj)
        {
            object manager = Field(handler, "objectManager");
            // unlike FromManager this wants a non-generic TryGetId(object, out string).
            MethodInfo method = manager == null ? null : manager.GetType().GetInterfaces().Concat(new[] { manager.GetType() })
                .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                .FirstOrDefault(m => m.Name == "TryGetId" && !m.IsGenericMethodDefinition && m.GetParameters().Length == 2
                    && m.GetParameters()[0].ParameterType == typeof(object) && m.GetParameters()[1].ParameterType == typeof(string).MakeByRefType());
            if (method == null)
            {
                return null;
            }
            object[] arguments = { obj, null };
            object result = method.Invoke(manager, arguments);
            return result is bool found && found ? arguments[1] as string : null;
        }

        /// <summary>
        /// asks Coop's ContainerProvider.TryResolve for the named interface; null when either type
        /// or the method is missing, or when resolving fails.
        /// </summary>
        public static object Resolve(string interfaceName)
        {
            Type container = AccessTools.TypeByName("GameInterface.ContainerProvider");
            Type iface = AccessTools.TypeByName(interfaceName);
            MethodInfo resolve = container == null ? null : container.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "TryResolve" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1);
            if (resolve == null || iface == null)
            {
                return null;
            }
            object[] arguments = { null };
            object ok = resolve.MakeGenericMethod(iface).Invoke(null, arguments);
            return ok is bool b && b ? arguments[0] : null;
        }

        public static void TellHero(object handler, string heroId, string text)
        {
            object players = Field(handler, "playerManager");
            // no controller for the hero means nothing is sent.
            string controller = players == null ? null : ControllerOfHero(players, heroId);
            if (controller != null)
            {
                TellController(handler, controller, text);
            }
        }

        public static string ControllerOfHero(object players, string heroId)
        {
            System.Collections.IEnumerable list = Field(players, "Players") as System.Collections.IEnumerable;
            if (list != null)
            {
                foreach (object player in list)
                {
                    if (player == null)
                    {
                        continue;
                    }
                    // ordinal, case-sensitive match; the first player with that HeroId wins.
                    if (string.Equals(Field(player, "HeroId") as string, heroId, StringComparison.Ordinal))
                    {
                        return Field(player, "ControllerId") as string;
                    }
                }
            }
            return null;
        }

        public static void TellController(object handler, string controller, string text)
        {
            try
            {
                object players = Field(handler, "playerManager");
                object network = Field(handler, "network");
                if (players == null || network == null || string.IsNullOrEmpty(controller))
                {
                    return;
                }
                // a TryGetPeer(string, out NetPeer) lookup; if LiteNetLib.NetPeer can't be found
                // this line throws, and the catch below logs it.
                MethodInfo findPeer = players.GetType().GetMethod("TryGetPeer", new[] { typeof(string), AccessTools.TypeByName("LiteNetLib.NetPeer").MakeByRefType() });
                object[] args = { controller, null };
                object ok = findPeer?.Invoke(players, args);
                if (ok is bool found && found && args[1] != null)
                {
                    TellPeer(network, args[1], controller, text);
                }
            }
            catch (Exception ex)
            {
                // only the exception's type name is logged.
                Log("Could not tell the player why: " + ex.GetType().Name);
            }
        }

        /// <summary>
        /// Sends the text as a COOP chat message, tagged "Server" so it is never mistaken for something a player typed.
        /// </summary>
        public static void TellPeer(object network, object peer, string controller, string text)
        {
            Type messageType = AccessTools.TypeByName("GameInterface.Services.Chat.Messages.NetworkChatMessage");
            Type channelType = AccessTools.TypeByName("GameInterface.Services.Chat.Messages.ChatChannel");
            if (messageType == null || channelType == null)
            {
                // thrown so TellController logs the failure instead of sending nothing silently.
                throw new MissingMemberException("NetworkChatMessage or ChatChannel");
            }
            // the controller id, or an empty string when it is null, goes in the fourth place.
            object message = Activator.CreateInstance(messageType, Enum.ToObject(channelType, 2), "", "Server", controller ?? "", "", text);
            // the SendImmediate chosen is the one whose second parameter accepts the message type.
            MethodInfo send = network.GetType().GetMethods().FirstOrDefault(m => m.Name == "SendImmediate" && m.GetParameters().Length == 2 && m.GetParameters()[1].ParameterType.IsAssignableFrom(messageType));
            if (send == null)
            {
                throw new MissingMethodException("SendImmediate");
            }
            send.Invoke(network, new[] { peer, message });
        }
    }
}
