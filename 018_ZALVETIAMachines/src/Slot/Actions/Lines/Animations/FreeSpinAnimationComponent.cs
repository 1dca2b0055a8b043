using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Actions.Lines.Animations
{
    /// <summary>
    /// Free spins' animations: the scatter win that begins them, each free spin's start (with the free spins' sounds),
    /// stop and win lines, and the last one's win before they end.
    /// </summary>
    public class FreeSpinAnimationComponent : SpinAnimationComponentBase
    {
        protected ISpinConfig FreeSpinConfig => MachineEnvironment.GameConfig.FreeSpinConfig;

        protected override void CreateAnimations()
        {
            GameStateMachine.MakeRequestToStopBeginFreeSpin.SetLazyAnimation(r => CreateSlotStopAction(r));
            GameStateMachine.StopToBeginFreeSpin.SetLazyAnimation(r => CreateScatterAnimation(r));
            // (A multi-engine slot's free spin starts all its engines, as its component's start does.)
            GameStateMachine.FreeSpinToMakeRequest.SetLazyAnimation(() => _reelEngines != null ? CreateStartSpinAnimation(FreeSpinConfig) :
                ActionPlanBuilder.BuildStartSpinPlan(FreeSpinConfig, MachineEnvironment.FreeSpinSoundModel, MachineEnvironment.GameConfig.AnticipationConfig));
            GameStateMachine.MakeRequestToStopFreeSpin.SetLazyAnimation(MakeRequestToStopFreeSpinsAnimation);
            GameStateMachine.StopToFreeSpin.SetLazyAnimation(r => BuildFreeSpinLineAction(r, FreeSpinConfig));
            GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(r => BuildFreeSpinLineAction(r, FreeSpinConfig));
        }

        /// <summary>A free spin's stop.</summary>
        protected virtual AbstractIntervalAction MakeRequestToStopFreeSpinsAnimation(SpinResponse current, SpinResponse previous)
        {
            return CreateSlotStopAction(current, FreeSpinConfig, MachineEnvironment.FreeSpinSoundModel);
        }

        protected virtual AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            return ActionPlanBuilder.BuildFreeSpinsLineAnimation(response.WinLines, response.ViewReels, spinConfig, MachineEnvironment.FreeSpinSoundModel);
        }

        /// <summary>The scatter win that gives the free spins.</summary>
        protected virtual AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            return ActionPlanBuilder.BuildScatterLineAnimation(response.WinLines, response.ViewReels, FreeSpinConfig,
                MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel());
        }
    }
}
