/*
 * Three kingdom protection settings; OfflineOnly is zero and therefore the default value.
 */
namespace Evrilin.ServerRules;

public enum KingdomProtectionMode
{
    OfflineOnly,
    Always,
    Off
}
