using Evtero;
using ZALVETIA.Machines.Minigame.MiniGame122;
using Evtero.Components;

namespace ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects
{
    /// <summary>
    /// One flight a movable reference renderer draws: the object drawn, where it starts and ends, how
    /// long it takes (milliseconds) and the move action built for it on its first draw.
    /// </summary>
    public class ReferenceSceneObject
    {
        public GameComponent SceneObject { get; set; }

        public Vector2D StartPosition { get; set; }

        public Vector2D EndPosition { get; set; }

        public float Duration { get; set; }

        public MovePositionAction MoveAction { get; set; }
    }
}
