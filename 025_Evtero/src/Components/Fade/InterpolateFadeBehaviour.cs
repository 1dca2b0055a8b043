using Evtero.Actions.Interval;
using Evtero.Utils;

namespace Evtero.Components.Fade
{
    /// <summary>
    /// A fade whose progress is an interpolation from 0 to 1 (in) or back to 0 (out) over
    /// Duration seconds; subclasses may change the ends of Action.
    /// </summary>
    public class InterpolateFadeBehaviour : AbstractFadeBehaviour
    {
        public readonly InterpolateIntervalAction<float> Action;

        public InterpolateFadeBehaviour(float durationInSeconds = 0.3f)
        {
            Action = new InterpolateIntervalAction<float>().WithParameters(durationInSeconds * 1000f, 0f, 1f,
                MathHelper.LinearFloatInterpolationDelegate, value => Progress.Value = value);
        }

        protected override void OnAnimateFadeIn()
        {
            Action.StartValue = Action.Value;
            Action.EndValue = 1f;
            Action.Begin();
        }

        protected override void OnFadeIn()
        {
            Action.EndValue = 1f;
            Action.End();
        }

        protected override void OnAnimateFadeOut()
        {
            Action.StartValue = Action.Value;
            Action.EndValue = 0f;
            Action.Begin();
        }

        protected override void OnFadeOut()
        {
            Action.EndValue = 0f;
            Action.End();
        }

        protected override bool Animate(float milliseconds) => Action.Step(milliseconds);
    }
}
