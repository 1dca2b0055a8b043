/*
 * Scales a node linearly from startScale to endScale over the given duration. Each interpolated
 * value is written straight to the node's TransformModel.Scale by the ValueChange handler.
 */
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace Evtero.Ext.Actions.Scale
{
    public class ScaleAction : InterpolateIntervalAction<Vector2D>
    {
        public ScaleAction(AbstractNode source, float duration, Vector2D startScale, Vector2D endScale)
        {
            this.WithParameters(duration, startScale, endScale, Vector2D.LinearInterpolation);

            this.SubscribeValueChange(source);
        }

        private void SubscribeValueChange(AbstractNode source)
        {
            this.ValueChange += (x) =>
            {
                source.TransformModel.Scale = x;
            };
        }
    }
}
