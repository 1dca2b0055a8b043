using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;

namespace Slots.Common.Utils.AnimatePropertyActions
{
    /// <summary>Moves a scene node of either scene version from where it stands when the action begins to a position over the duration (ms).</summary>
    public class MoveToPositionAction : InterpolateIntervalAction<Vector2D>
    {
        private readonly GameComponent _node;

        public MoveToPositionAction(GameComponent node, Vector2D position, float duration)
        {
            _node = node;
            WithParameters(duration, Vector2D.Zero, position, Vector2D.LinearInterpolation, value => node.GetTransformModel().Position = value);
        }

        public override void Begin()
        {
            StartValue = _node.GetTransformModel().Position;
            base.Begin();
        }
    }
}
