/*
 * Empty abstract base that every game state machine derives from, so callers can hold any of them
 * without the response type parameter.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine;

public abstract class AbstractGameStateMachine
{
}
