namespace Evrilin.ServerRules;

// Why an unstuck request was refused.
public enum UnstuckBlock
{
    /// <summary>
    /// Zero, so an unset value means the request was not refused.
    /// </summary>
    None,
    HostOnly,
    Prisoner,
    InFight,
    InSiege,
    ArmyInFight,
    EnemiesNear,
    Cooldown
}
