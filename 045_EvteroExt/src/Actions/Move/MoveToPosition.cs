/*
 * Interpolates a component's position from wherever it is at Begin to a fixed point. ValueChange
 * writes each step through GetTransformModel, and the duration defaults to zero.
 */
using Evtero.Actions.Interval;
using Evtero.Components;

namespace Evtero.Ext.Actions.Move
{
    public class MoveToPosition : InterpolateIntervalAction<Vector2D>
    {
        private readonly GameComponent _source;
        private readonly Vector2D _dest;

        public MoveToPosition(GameComponent source, Vector2D dest, float duration = 0f)
        {
            _source = source;
            _dest = dest;
            DurationInMilliseconds = duration;

            ValueChange += value =>
            {
                _source.GetTransformModel().Position = value;
            };
        }

        public override void Begin()
        {
            StartValue = _source.GetTransformModel().Position;

            base.Begin();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // EndValue is assigned before base.Update computes the step, although the target
            // itself is fixed.
            EndValue = _dest;

            return base.Update(elapsedtime, lastupdatetime);
        }
    }
}
