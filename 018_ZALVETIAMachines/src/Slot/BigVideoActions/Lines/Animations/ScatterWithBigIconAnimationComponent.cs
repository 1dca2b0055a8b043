/*
 * Scatter animation component that uses ScatterLineActionWithBigIcon, together with the
 * activator's super-stack action, when the response has a valid super stack. Otherwise it keeps
 * the base scatter animation.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines.Animations
{
    internal class ScatterWithBigIconAnimationComponent : ScatterAnimationComponent
    {
        private readonly BigVideoActivatorComponent _bigVideoActivator;

        public ScatterWithBigIconAnimationComponent(BigVideoActivatorComponent bigVideoActivator)
        {
            _bigVideoActivator = bigVideoActivator;
        }

        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            // The super stack is detected again for each response.
            var stack = _bigVideoActivator.StackDetector.GetSuperStack(response);

            if (!stack.IsValid)
                return base.BuildScatterLineAnimation(response);

            // GameConfig.FreeSpinConfig, the "repeated" animation name and the regular win and
            // start-spin sounds are used, with scatter icons reduced to their IconIndex values.
            return new ScatterLineActionWithBigIcon(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                MachineEnvironment.GameConfig.FreeSpinConfig,
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                GetRegularSoundModel().GetStartSpinSound(),
                MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList(),
                _bigVideoActivator.GetSuperStackAction(stack)
            );
        }
    }
}
