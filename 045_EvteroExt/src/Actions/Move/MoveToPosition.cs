using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace Evtero.Ext.Actions.Move
{
    public class MoveToPosition : InterpolateIntervalAction<Vector2D>
    {
        private readonly AbstractNode _source;
        private readonly Vector2D _dest;

        public MoveToPosition(AbstractNode source, Vector2D dest, float duration = 0f)
        {
            _source = source;
            _dest = dest;
            DurationInMilliseconds = duration;

            ValueChange += value =>
            {
                _source.TransformModel.Position = value;
            };
        }

        public override void Begin()
        {
            StartValue = _source.TransformModel.Position;

            base.Begin();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // The fixed target is set on each update, overwriting any EndValue assigned from
            // outside.
            EndValue = _dest;

            return base.Update(elapsedtime, lastupdatetime);
        }
    }
}
