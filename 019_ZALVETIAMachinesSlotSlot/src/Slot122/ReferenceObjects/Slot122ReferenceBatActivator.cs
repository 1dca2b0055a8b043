/*
 * Plays a bat flight animation for several concurrent flights that share one scene object. The
 * constructor wraps the object in a ReferenceModelNode that takes its place in the old container.
 * Each Start queues an entry for the Bezier-moving, scaling render node and records the flight,
 * keyed by start and middle positions. The container receives the start event when a flight begins
 * with a new key, and the stop event when Stop clears the last tracked flight. Start and Stop
 * shift positions by the same offset, so their keys match.
 */
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122.ReferenceObjects;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using System.Linq;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects
{
    internal class Slot122ReferenceBatActivator
    {
        /// <summary>
        /// The ReferenceModelNode wrapper, not the object passed in; its parent is the original
        /// container, which receives the state events.
        /// </summary>
        private readonly AbstractNode _referencedObject;
        /// <summary>
        /// Flights in progress; Start always adds entries with a value.
        /// </summary>
        private readonly List<BatFlyingInfo?> _anticipatorsByReels;
        private readonly AnimationNameConvention _animationConvention;
        private readonly Slot122ReferenceRenderObjectWithScaleAndBezierMoving _render;
        /// <summary>
        /// Subtracted from every position passed to Start and Stop.
        /// </summary>
        private readonly Vector2D _offset;

        public Slot122ReferenceBatActivator(AbstractNode referencedObject, AnimationNameConvention animationConvention,
            Slot122ReferenceRenderObjectWithScaleAndBezierMoving render, Vector2D offset)
        {
            _offset = offset;
            _animationConvention = animationConvention;
            _render = render;
            _anticipatorsByReels = new List<BatFlyingInfo?>();

            // The object's parent must be a ControlNode for the reparenting below.
            var container = referencedObject.Parent as ControlNode;
            var referenceNode = new ReferenceModelNode(referencedObject.Game, 0);

            // Reparents the object under the wrapper, and the wrapper then takes its place in the
            // container.
            container.RemoveChild(referencedObject);
            referenceNode.AddChild(referencedObject);
            container.AddChild(referenceNode);

            _referencedObject = referenceNode;
        }

        public void Start(Vector2D startPosition, Vector2D middlePosition, Vector2D endPosition, int moveDuration, Vector2D startScale, Vector2D endScale, float scaleDuration)
        {
            if (_referencedObject == null)
                return;

            // Example: offset (40, 10) and start (140, 60) give a stored start of (100, 50).
            var start = startPosition - _offset;
            var middle = middlePosition - _offset;
            var end = endPosition - _offset;

            var oi = new ReferenceComplexSceneObject
            {
                SceneObject = _referencedObject,
                StartPosition = start,
                MiddlePosition = middle,
                EndPosition = end,
                MoveDuration = moveDuration,
                StartScale = startScale,
                EndScale = endScale,
                ScaleDuration = scaleDuration
            };

            _render.RenderedObjects.Add(oi);

            // True on an empty list, so the first flight always posts the start event; later ones
            // post it only if no tracked flight has the same start and middle positions.
            if (_anticipatorsByReels.All(a => a.HasValue && !(a.Value.StartPosition.X == start.X && a.Value.StartPosition.Y == start.Y && a.Value.MiddlePosition.X == middle.X && a.Value.MiddlePosition.Y == middle.Y)))
                _referencedObject.Parent.PostStateMachineEvent(_animationConvention.GetStartStateName());

            // Recorded after the check, so the new flight is not compared with itself.
            _anticipatorsByReels.Add(new BatFlyingInfo(start, middle, _referencedObject));
        }

        public void Stop(Vector2D startPosition, Vector2D middlePosition, Vector2D endPosition)
        {
            var start = startPosition - _offset;
            var middle = middlePosition - _offset;
            var end = endPosition - _offset;

            // Every tracked flight with this start and middle matches, whatever end position is
            // given.
            var anticipators = _anticipatorsByReels.Where(a => a.HasValue &&
                                                               a.Value.StartPosition.X == start.X && a.Value.StartPosition.Y == start.Y && a.Value.MiddlePosition.X == middle.X && a.Value.MiddlePosition.Y == middle.Y).ToList();

            for (var index = 0; index < anticipators.Count; index++)
            {
                var anticipator = anticipators[index];
                if (!anticipator.HasValue) continue;
                // Removes one equal entry from the tracked list for each match.
                _anticipatorsByReels.Remove(anticipator);

                // One render entry with the same key is dropped per matched flight, the first in
                // list order each time, so two matches remove two entries.
                var renderObject = _render.RenderedObjects.FirstOrDefault(i =>
                    i.StartPosition.X == start.X && i.StartPosition.Y == start.Y && i.MiddlePosition.X == middle.X && i.MiddlePosition.Y == middle.Y);

                if (renderObject != null)
                    _render.RenderedObjects.Remove(renderObject);

                // Checked for each match, so the stop event is posted once, on the match that
                // empties the list. If flights with other keys remain, no stop event is posted.
                if (_anticipatorsByReels.Count == 0)
                    anticipator.Value.SceneObject.GetParent().PostStateMachineEvent(_animationConvention.GetStopStateName());
            }
        }
    }

    /// <summary>
    /// Key and owner of one tracked flight; Stop compares StartPosition and MiddlePosition field by
    /// field.
    /// </summary>
    internal struct BatFlyingInfo
    {
        public readonly Vector2D StartPosition;
        public readonly Vector2D MiddlePosition;
        public readonly Evtero.Components.GameComponent SceneObject;

        public BatFlyingInfo(Vector2D startPosition, Vector2D middlePosition, Evtero.Components.GameComponent sceneObject)
        {
            StartPosition = startPosition;
            MiddlePosition = middlePosition;
            SceneObject = sceneObject;
        }
    }
}
