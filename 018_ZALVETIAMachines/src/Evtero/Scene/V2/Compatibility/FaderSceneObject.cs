using Evtero.Actions.Interval;
using Evtero.Ext.Scene;

namespace Evtero.Scene.V2.Compatibility
{
    /// <summary>
    /// A dimming layer over the whole screen that fades in and out: the machines darken the slot
    /// with it while a feature plays (92's random wilds, 113's doors, 164's map, 184's fortune).
    /// </summary>
    public class FaderSceneObject : FadeSceneObject
    {
        private float _duration = 300;
        private float _maxFade = 200 / 255f;

        public FaderSceneObject(Game game)
            : base(game, 0)
        {
        }

        /// <summary>The time of a fade in or out, in milliseconds.</summary>
        public FaderSceneObject WithDuration(float duration)
        {
            _duration = duration;
            return this;
        }

        /// <summary>The darkest the layer gets, as black's alpha from 0 to 255.</summary>
        public FaderSceneObject WithMaxFade(int maxFade)
        {
            _maxFade = maxFade / 255f;
            return this;
        }

        public AbstractIntervalAction GetShowFadeAnimation()
        {
            return FadeAnimation(0, _maxFade);
        }

        public AbstractIntervalAction GetHideFadeAnimation()
        {
            return FadeAnimation(_maxFade, 0);
        }

        private AbstractIntervalAction FadeAnimation(float from, float to)
        {
            return new InterpolateIntervalAction<float>().WithParameters(_duration, from, to,
                (start, end, progress) => start + (end - start) * progress, fade => Fade = fade);
        }
    }
}
