/*
 * Free-spin animation component with two overrides, for line wins and for scatter wins. Each one
 * detects the super stack from the response on its own. A valid stack selects a big-icon action
 * that carries the activator's super-stack action, and an invalid stack defers to the base
 * component. The two overrides do not share a detected stack.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines.Animations
{
    internal class FreeSpinWithBigIconAnimationComponent : FreeSpinAnimationComponent
    {
        private readonly BigVideoActivatorComponent _bigVideoActivator;

        public FreeSpinWithBigIconAnimationComponent(BigVideoActivatorComponent bigVideoActivator)
        {
            _bigVideoActivator = bigVideoActivator;
        }

        /// <summary>
        /// The config passed in by the caller is forwarded to the big-icon line action.
        /// </summary>
        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            var stack = _bigVideoActivator.StackDetector.GetSuperStack(response);

            // Falling back keeps the base free-spin line animation unchanged.
            if (!stack.IsValid)
                return base.BuildFreeSpinLineAction(response, spinConfig);

            // The win sound comes from the free-spin sound model, unlike the scatter path below.
            return new FreeSpinLineActionWithBigIcon(
                MachineEnvironment.ReelEngine,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                spinConfig,
                MachineEnvironment.FreeSpinSoundModel.GetWinSound(),
                _bigVideoActivator.GetSuperStackAction(stack)
            );
        }

        /// <summary>
        /// This path uses GameConfig.FreeSpinConfig and the regular sound model, not the free-spin
        /// sound model.
        /// </summary>
        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            var stack = _bigVideoActivator.StackDetector.GetSuperStack(response);

            if (!stack.IsValid)
                return base.CreateScatterAnimation(response);

            // The scatter icons are reduced to their IconIndex list, the animation name is
            // "repeated", and both the win and start-spin sounds come from the regular model.
            return
                new ScatterLineActionWithBigIcon(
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
