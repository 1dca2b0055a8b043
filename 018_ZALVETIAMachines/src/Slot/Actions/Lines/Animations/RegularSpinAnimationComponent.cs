using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Actions.Lines.Animations
{
    /// <summary>
    /// A regular spin's animations: the reels start when a spin is asked for, stop on the response, and its win lines
    /// show (once and quickly while auto spins run, so the next spin follows).
    /// </summary>
    public class RegularSpinAnimationComponent : SpinAnimationComponentBase
    {
        protected override void CreateAnimations()
        {
            GameStateMachine.IdleToMakeRequest.SetLazyAnimation(CreateStartSpinAnimation);
            GameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(r => CreateSlotStopAction(r));
            GameStateMachine.RegularSpinToIdle.SetLazyAnimation(r => _slotState != null && _slotState.IsAutospins
                ? CreateAutoSpinsLineAnimation(r, GetRegularSoundModel())
                : CreateLineAnimation(r, GetRegularSoundModel()));
        }

        protected virtual AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return ActionPlanBuilder.BuildRegularLineAnimation(response.WinLines, response.ViewReels, GetRegularSpinConfig(), soundModelFactory);
        }

        protected virtual AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return ActionPlanBuilder.BuildAutoSpinsLineAnimation(response.WinLines, response.ViewReels, MachineEnvironment.GameConfig.FreeSpinConfig, soundModelFactory);
        }
    }
}
