/*
 * Moves a node toward another node by interpolating its local position, which ValueChange writes
 * back each step. The start is captured once in Begin, while the end is recomputed on every
 * Update, so a target that moves during the action is still reached. The two subclasses change
 * either the start, by snapping to a third node first, or the end, by aiming at the target's
 * bounding-box center.
 */
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace Evtero.Ext.Actions.Move
{
    public class MoveToObject : InterpolateIntervalAction<Vector2D>
    {
        private readonly AbstractNode _source;
        private readonly AbstractNode _dest;

        public MoveToObject(AbstractNode source, AbstractNode dest)
        {
            _source = source;
            _dest = dest;

            ValueChange += val =>
            {
                _source.TransformModel.Position = val;
            };
        }

        public override void Begin()
        {
            StartValue = _source.TransformModel.Position;

            base.Begin();
        }

        protected virtual void SetEndValue()
        {
            // Converts the target's world position into the space of the source's parent, since
            // Position is local to that parent. The source must therefore have a parent.
            EndValue = _source.Parent.TransformModel.InvertTransformVector(ref _dest.TransformModel.WorldTransform.Position);
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            SetEndValue();

            return base.Update(elapsedtime, lastupdatetime);
        }
    }

    public class MoveFromToObjectAction : MoveToObject
    {
        private readonly AbstractNode _from;
        private readonly AbstractNode _source;

        public MoveFromToObjectAction(AbstractNode source, AbstractNode @from, AbstractNode to) : base(source, to)
        {
            _from = @from;
            _source = source;
        }

        public override void Begin()
        {
            // Runs before base.Begin so the snapped position becomes StartValue. The local
            // Position is copied as is, with no conversion between parents.
            _source.TransformModel.Position = _from.TransformModel.Position;

            base.Begin();
        }
    }

    public class MoveToObjectCenter : MoveToObject
    {
        private readonly AbstractNode _source;
        private readonly AbstractNode _dest;

        public MoveToObjectCenter(AbstractNode source, AbstractNode dest) : base(source, dest)
        {
            _source = source;
            _dest = dest;
        }

        protected override void SetEndValue()
        {
            _dest.CalculateBounds(BoundsCalculateOption.None);
            // Center of the bounds in the target's local space, e.g. a 200 by 100 rect gives (100,
            // 50), which is then mapped to world. Bounds are recalculated first because this runs
            // every frame.
            var res = _dest.CalculateLocalToWorld(new Vector2D(_dest.BoundingRect.Width * 0.5f, _dest.BoundingRect.Height * 0.5f));
            EndValue = _source.Parent.TransformModel.InvertTransformVector(ref res);
        }
    }
}
