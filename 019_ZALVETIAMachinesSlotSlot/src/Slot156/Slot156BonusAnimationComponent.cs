/*
 * Builds the Slot156 bonus animation as a Slot156BonusLineAction from the response's view reels
 * and win lines, the machine's reel engine, line model, line renderer, regular spin config and win
 * sound.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using System.Linq;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal class Slot156BonusAnimationComponent : BonusAnimationComponent
    {
        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            // Only the IconIndex of each configured bonus icon is passed on, and "repeated" is the
            // animation name handed to the action.
            return new Slot156BonusLineAction(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated",
                GetRegularSoundModel().GetWinSound(),
				MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList());
        }
    }
}
