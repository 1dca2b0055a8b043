/*
 * Regular-spin animation component whose manual-spin and auto-spin line animations switch to
 * big-icon versions when the response contains a valid super stack. Each override detects the
 * stack on its own and passes the activator's super-stack action into the new line action. Without
 * a valid stack the base animation is used.
 */
using ZALVETIA.Machines.Slot.Common.SuperStack;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines.Animations
{
    internal class RegularSpinWithBigIconAnimationComponent : RegularSpinAnimationComponent
    {
        private readonly BigVideoActivatorComponent _bigVideoActivator;

        public RegularSpinWithBigIconAnimationComponent(BigVideoActivatorComponent bigVideoActivator)
        {
            _bigVideoActivator = bigVideoActivator;
        }

        /// <summary>
        /// The win sound is taken from the sound model passed in, so the caller decides which sound
        /// set is used.
        /// </summary>
        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            var stack = _bigVideoActivator.StackDetector.GetSuperStack(response);

            // An invalid stack returns exactly the base regular-spin line animation.
            if (!stack.IsValid)
                return base.CreateLineAnimation(response, soundModelFactory);

            // The wild, bonus and scatter index lists are inherited fields, passed through so that
            // the big-icon action can tell special-symbol lines apart.
            return new RegularSpinLineActionWithBigIcon(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                GetRegularSpinConfig(),
                "repeated",
                _wildsIconsIndexes,
                _bonusIconsIndexes,
                _scatterIconsIndexes,
                soundModelFactory.GetWinSound(),
                _bigVideoActivator.GetSuperStackAction(stack));
        }


        /// <summary>
        /// This path is built from fewer inputs: no view reels, no icon lists and no animation
        /// name.
        /// </summary>
        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            var stack = _bigVideoActivator.StackDetector.GetSuperStack(response);

            if (!stack.IsValid)
                return base.CreateAutoSpinsLineAnimation(response, soundModelFactory);

            // It uses GameConfig.FreeSpinConfig, not GetRegularSpinConfig, even though this is the
            // auto-spin line animation.
            return new AutoSpinLineActionWithBigIcon(
                MachineEnvironment.ReelEngine,
                response.WinLines,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                MachineEnvironment.GameConfig.FreeSpinConfig,
                soundModelFactory.GetWinSound(),
                _bigVideoActivator.GetSuperStackAction(stack));
        }
    }
}
