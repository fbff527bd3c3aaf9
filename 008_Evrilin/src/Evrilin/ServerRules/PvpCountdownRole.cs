/*
 * Starts at 1, so Attacker is 2 and a default value of 0 names no member.
 */
namespace Evrilin.ServerRules;

public enum PvpCountdownRole
{
    Caught = 1,
    Attacker
}
