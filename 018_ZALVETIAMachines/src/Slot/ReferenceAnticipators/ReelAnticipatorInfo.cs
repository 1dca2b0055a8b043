using Evtero;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>One reference object's flight that plays: where it starts, the key it is found by, and the node drawn.</summary>
    public struct ReelAnticipatorInfo
    {
        public readonly Vector2D StartPosition;
        public readonly GameComponent SceneObject;

        public ReelAnticipatorInfo(Vector2D startPosition, GameComponent sceneObject)
        {
            StartPosition = startPosition;
            SceneObject = sceneObject;
        }
    }
}
