/*
 * Puts a bonus spin's reel stop, with the regular spin config and sounds, and then its bonus win
 * onto two game state machine transitions, each built from the spin response.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Actions.Lines.Animations
{
    /// <summary>A bonus spin's animations: the reels stop on the response, then the bonus win shows.</summary>
    public class BonusAnimationComponent : SpinAnimationComponentBase
    {
        protected override void CreateAnimations()
        {
            GameStateMachine.MakeRequestToStopBonus.SetLazyAnimation(r => CreateSlotStopAction(r));
            GameStateMachine.StopToBonus.SetLazyAnimation(r => CreateBonusAnimation(r));
        }

        protected virtual AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            // Passes the bonus icon indexes gathered from the slot params at initialization, the
            // regular config and the "repeated" animation name.
            return new BonusLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated",
                GetRegularSoundModel().GetWinSound(), _bonusIconsIndexes);
        }
    }
}
