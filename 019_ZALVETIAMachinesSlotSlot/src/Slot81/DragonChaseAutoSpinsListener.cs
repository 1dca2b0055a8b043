/*
 * Swaps in custom auto-spin animations on two state machine transitions. Leaving idle to request a
 * spin plays a start-spin plan. Returning from a regular spin to idle plays a win-line animation
 * built from that spin's response. Both plans use the free-spin sound model, and the win-line plan
 * uses the free-spin config instead of the regular one.
 */
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    class DragonChaseAutoSpinsListener : AutoSpinGameLogicComponentListener
    {
        public DragonChaseAutoSpinsListener(FooterComponent footerComponent) : base(footerComponent) { }

        protected override void CreateAutoSpinAnimation()
        {
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(build001);

            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(build100);
        }

        Evtero.Actions.Interval.AbstractIntervalAction build001()
        {
            return _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel, _reelsGame.GameConfig.AnticipationConfig);
        }

        Evtero.Actions.Interval.AbstractIntervalAction build100(SpinResponse r)
        {
            return _actionPlanBuilder.BuildAutoSpinsLineAnimation(r.WinLines, r.ViewReels, _reelsGame.GameConfig.FreeSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel);
        }
    }
}
