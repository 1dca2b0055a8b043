using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Minigame.ReferenceMiniGame
{
    /// <summary>
    /// One flight a mini game's reference render object draws: the node drawn, where it starts and
    /// ends, how long it takes (milliseconds) and the move action built for it on its first draw.
    /// </summary>
    public class ReferenceNode
    {
        public AbstractNode Node { get; set; }

        public Vector2D StartPosition { get; set; }

        public Vector2D EndPosition { get; set; }

        public float Duration { get; set; }

        public InterpolateIntervalAction<Vector2D> MoveAction { get; set; }
    }
}
