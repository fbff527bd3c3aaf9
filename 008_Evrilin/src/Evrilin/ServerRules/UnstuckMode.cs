/*
 * Three unstuck settings; Allowed is zero and therefore the default value.
 */
namespace Evrilin.ServerRules;

public enum UnstuckMode
{
    Allowed,
    NotInFights,
    HostOnly
}
