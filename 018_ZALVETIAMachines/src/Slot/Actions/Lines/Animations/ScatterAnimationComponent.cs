/*
 * Puts a scatter spin's reel stop, with the regular config and sounds, and the scatter win that
 * follows onto two state machine transitions, each built from the spin response.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Actions.Lines.Animations
{
    /// <summary>A scatter spin's animations: the reels stop on the response, then the scatter win shows.</summary>
    public class ScatterAnimationComponent : SpinAnimationComponentBase
    {
        protected override void CreateAnimations()
        {
            GameStateMachine.MakeRequestToStopScatter.SetLazyAnimation(r => CreateSlotStopAction(r));
            GameStateMachine.StopToScatter.SetLazyAnimation(r => BuildScatterLineAnimation(r));
        }

        protected virtual AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            // Uses the free spins' config with the regular sound model, as the free spin
            // component's scatter animation does.
            return ActionPlanBuilder.BuildScatterLineAnimation(response.WinLines, response.ViewReels, MachineEnvironment.GameConfig.FreeSpinConfig,
                MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel());
        }
    }
}
