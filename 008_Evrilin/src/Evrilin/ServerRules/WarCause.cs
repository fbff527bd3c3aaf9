/*
 * Five war causes; AiProposal is zero and therefore the default value.
 */
namespace Evrilin.ServerRules;

public enum WarCause
{
    AiProposal,
    KingdomDecision,
    PlayerHostility,
    Rebellion,
    Other
}
