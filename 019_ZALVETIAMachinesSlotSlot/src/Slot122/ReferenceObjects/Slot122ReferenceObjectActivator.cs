/*
 * Plays one scene object along straight start-to-end moves for several concurrent anticipations,
 * keyed by start position. The constructor moves the object into a ReferenceModelNode that takes
 * its place in the same parent. Start adds an entry with a duration to the movable render node and
 * records the start. Stop clears every record and render entry with that start. The parent gets
 * the start event when a new start position appears, and the stop event once no record is left.
 */
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects
{
    internal class Slot122ReferenceObjectActivator
    {
        /// <summary>
        /// The wrapper node; its parent is the original parent, which receives the state events.
        /// </summary>
        private readonly AbstractNode _referencedObject;
        private readonly List<ReelAnticipatorInfo?> _anticipatorsByReels;
        private readonly AnimationNameConvention _animationConvention;
        private readonly MovableReferenceRenderNode _render;
        /// <summary>
        /// Subtracted from every position, so that Start and Stop keys agree.
        /// </summary>
        private readonly Vector2D _offset;
       
        public Slot122ReferenceObjectActivator(AbstractNode referencedObject, AnimationNameConvention animationConvention,
            MovableReferenceRenderNode render, Vector2D offset)
        {
            _offset = offset;
            _animationConvention = animationConvention;
            _render = render;
            _anticipatorsByReels = new List<ReelAnticipatorInfo?>();

            var container = referencedObject.Parent;
            var referenceNode = new ReferenceModelNode(referencedObject.Game, 0);

            container.RemoveChild(referencedObject);
            referenceNode.AddChild(referencedObject);
            container.AddChild(referenceNode);

            _referencedObject = referenceNode;
        }

        public void Start(Vector2D startPosition, Vector2D endPosition, int duration)
        {
            if (_referencedObject == null)
                return;

            // Example: offset (0, 20) and start (300, 220) store (300, 200); Stop must be given
            // (300, 220) to match it.
            var start = startPosition - _offset;
            var end = endPosition - _offset;

            var oi = new ReferenceSceneObject
            {
                SceneObject = _referencedObject,
                StartPosition = start,
                EndPosition = end,
                Duration = duration
            };

            _render.RenderedObjects.Add(oi);

            // True on an empty list, so the first flight posts the start event; later ones post it
            // only if no tracked flight has the same start position.
            if (_anticipatorsByReels.All(a => a.HasValue && !(a.Value.StartPosition.X == start.X && a.Value.StartPosition.Y == start.Y)))
                _referencedObject.Parent.PostStateMachineEvent(_animationConvention.GetStartStateName());

            // Recorded after the check, so the new entry is not compared with itself.
            _anticipatorsByReels.Add(new ReelAnticipatorInfo(start, _referencedObject));            
        }

        public void Stop(Vector2D startPosition, Vector2D endPosition)
        {
            var start = startPosition - _offset;
            var end = endPosition - _offset;

            // Matches on start position only, so two flights from the same start are stopped
            // together, even if their ends differ.
            var anticipators = _anticipatorsByReels.Where(a => a.HasValue &&
                                                               a.Value.StartPosition.X == start.X && a.Value.StartPosition.Y == start.Y).ToList();

            for (var index = 0; index < anticipators.Count; index++)
            {
                var anticipator = anticipators[index];
                if (!anticipator.HasValue) continue;

                _anticipatorsByReels.Remove(anticipator);

                // Takes the first render entry with that start for each match, so one entry is
                // removed per matched record.
                var renderObject = _render.RenderedObjects.FirstOrDefault(i =>
                    i.StartPosition.X == start.X && i.StartPosition.Y == start.Y);

                if (renderObject != null)
                    _render.RenderedObjects.Remove(renderObject);

                // Inside the loop, so the stop event fires once, on the match that empties the
                // list, and not at all while records with other starts remain.
                if (_anticipatorsByReels.Count == 0)
                    anticipator.Value.SceneObject.GetParent().PostStateMachineEvent(_animationConvention.GetStopStateName());
            }

            
        }
    }   
}
