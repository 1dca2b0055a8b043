using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;

namespace Slots.Common.Utils.AnimatePropertyActions
{
    /// <summary>Scales a scene node of either scene version from one scale to another over the duration (ms).</summary>
    public class ScaleAction : InterpolateIntervalAction<Vector2D>
    {
        public ScaleAction(GameComponent node, float duration, Vector2D startScale, Vector2D endScale)
        {
            WithParameters(duration, startScale, endScale, Vector2D.LinearInterpolation, scale => node.GetTransformModel().Scale = scale);
        }
    }
}
