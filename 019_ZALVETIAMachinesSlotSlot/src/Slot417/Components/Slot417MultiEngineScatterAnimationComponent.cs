/*
 * Scatter animation component that keeps the base setup and then gives three scatter-related state
 * transitions zero-length empty actions, so those transitions play no animation.
 */
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Components
{
    internal class Slot417MultiEngineScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        public override void Initialize()
        {
            base.Initialize();

            GameStateMachine.MakeRequestToStopScatter.SetLazyAnimation(() => new EmptyIntervalAction(0));
            GameStateMachine.StopToScatter.SetLazyAnimation(() => new EmptyIntervalAction(0));
            GameStateMachine.BonusToScatter.SetLazyAnimation(() => new EmptyIntervalAction(0));
        }
    }
}
