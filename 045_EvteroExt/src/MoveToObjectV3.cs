namespace Evtero.Ext
{
    using Evtero.Actions.Interval;
    using Evtero.Scene.V3;

    /// <summary>
    /// Same as MoveToObject, for V3 nodes.
    /// </summary>
    public class MoveToObjectV3 : InterpolateIntervalAction<Vector2D>
    {
        private readonly AbstractNode _dest;
        private readonly AbstractNode _source;

        public MoveToObjectV3(AbstractNode source, AbstractNode dest)
        {
            this._source = source;
            this._dest = dest;
            base.ValueChange += delegate (Vector2D position) {
                this._source.TransformModel.Position = position;
            };
        }

        public override void Begin()
        {
            // Captured before base.Begin so interpolation starts from the current position.
            base.StartValue = this._source.TransformModel.Position;
            base.Begin();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // Re-read each update to follow the destination.
            SetEndValue();
            return base.Update(elapsedtime, lastupdatetime);
        }

        /// <summary>
        /// The destination's world position in the source parent's space, so the source needs a
        /// Parent; subclasses aim elsewhere (MoveToObjectCenterV3: the destination's centre).
        /// </summary>
        protected virtual void SetEndValue()
        {
            base.EndValue = this._source.Parent.TransformWorldToLocal(this._dest.TransformModel.WorldPosition);
        }
    }
}
