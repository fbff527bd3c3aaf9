/*
 * Three timeout values; None is zero, so an unset value reads as None.
 */
namespace Evrilin.ServerRules;

public enum PvpTimeout
{
    None,
    Battle,
    Left
}
