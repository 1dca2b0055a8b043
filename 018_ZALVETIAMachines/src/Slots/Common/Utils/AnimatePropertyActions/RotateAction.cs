using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;

namespace Slots.Common.Utils.AnimatePropertyActions
{
    /// <summary>Turns a scene node of either scene version from one angle to another (degrees) over the duration (ms).</summary>
    public class RotateAction : InterpolateIntervalAction<float>
    {
        public RotateAction(GameComponent node, float duration, float startAngle, float endAngle)
        {
            WithParameters(duration, startAngle, endAngle, Evtero.Utils.MathHelper.LinearFloatInterpolationDelegate, angle => node.GetTransformModel().Angle = angle);
        }
    }
}
