using System;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace Evtero.Ext.Actions.Rotate
{
    public class RotateToObject : InterpolateIntervalAction<Vector2D>
    {
        private readonly AbstractNode _source, _destination;

        public RotateToObject(AbstractNode source, AbstractNode destination)
        {
            this._source = source;
            this._destination = destination;
            this.ValueChange += val =>
            {
                this._source.TransformModel.Skew = val;
            };
        }

        /// <summary>
        /// Skew starts from its current value, so a rotation that was interrupted goes on from
        /// where it stopped.
        /// </summary>
        public override void Begin()
        {
            this.StartValue = this._source.TransformModel.Skew;
            // X is negated so the angle sign follows the scene's axes. Atan2 of x and y covers the
            // full circle, and the result is cut to whole degrees.
            var x = -(this._source.TransformModel.Position.X - this._destination.TransformModel.Position.X);
            var y = (this._source.TransformModel.Position.Y - this._destination.TransformModel.Position.Y);
            var degrees = (int)(Math.Atan2(x, y) * (180.0 / Math.PI));
            // Both skew components get the same angle, which gives a plain rotation.
            this.EndValue = new Vector2D(degrees, degrees);

            base.Begin();
        }
    }
}
