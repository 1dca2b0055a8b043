/*
 * Bonus animation component that checks each spin response for a super stack. When the stack is
 * valid, it builds a BonusLineActionWithBigIcon that carries the big-video action for that stack.
 * Otherwise it falls back to the base bonus animation.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines.Animations
{
    internal class BonusWithBigIconAnimationComponent : BonusAnimationComponent
    {
        private readonly BigVideoActivatorComponent _bigVideoActivator;

        public BonusWithBigIconAnimationComponent(BigVideoActivatorComponent bigVideoActivator)
        {
            _bigVideoActivator = bigVideoActivator;
        }

        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            // The stack is detected again for every response; no result is cached between spins.
            var stack = _bigVideoActivator.StackDetector.GetSuperStack(response);

            // An invalid stack gives exactly the base class's animation, so nothing from the
            // big-video path is used.
            if (!stack.IsValid)
                return base.CreateBonusAnimation(response);

            // The bonus icons are reduced to their IconIndex values, and the animation name is
            // fixed to "repeated".
            return new BonusLineActionWithBigIcon(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList(),
                _bigVideoActivator.GetSuperStackAction(stack)
            );
        }
    }
}
