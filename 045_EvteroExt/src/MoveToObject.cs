/*
 * Moves the source's local position toward a destination that may itself be moving. Begin takes
 * the source's current position as the start. Each Update recomputes the end from the
 * destination's world position, converted into the source parent's local space, and the
 * interpolated value reaches the source through the ValueChange handler.
 */
namespace Evtero.Ext
{
    using Evtero.Actions.Interval;
    using Evtero.Scene.V2;
    using Evtero.Scene.V2ToV3Migration;

    public class MoveToObject : InterpolateIntervalAction<Vector2D>
    {
        private readonly INodeWrapper _dest;
        private readonly SceneObject _source;

        public MoveToObject(SceneObject source, SceneObject dest)
        {
            this._source = source;
            this._dest = new SceneObjectWrapper(dest);
            base.ValueChange += delegate (Vector2D position) {
                this._source.TransformModel.Position = position;
            };
        }

        public MoveToObject(SceneObject source, INodeWrapper dest)
        {
            this._source = source;
            this._dest = dest;
            base.ValueChange += delegate (Vector2D position) {
                this._source.TransformModel.Position = position;
            };
        }

        public override void Begin()
        {
            // Read at Begin, so a series can place the source first and this start value still
            // picks that up.
            base.StartValue = this._source.TransformModel.Position;
            base.Begin();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // Recomputed on every update so the move follows a moving destination. The source must
            // have a Parent, or this dereferences null.
            base.EndValue = this._source.Parent.TransformWorldToLocal(this._dest.TransformModel.WorldPosition);
            return base.Update(elapsedtime, lastupdatetime);
        }
    }
}
