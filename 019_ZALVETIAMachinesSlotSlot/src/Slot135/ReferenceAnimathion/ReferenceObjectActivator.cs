using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion
{
    /// <summary>
    /// Flies one scene object as many times at once as it is started: the object is put in a reference model
    /// under its own parent, and each flight draws that model from its start to its end (both less the offset
    /// given) on the movable renderer. The first flight plays the object's start state, the last one stopped its
    /// stop state (as 146's activator, driven by its fly component, and 122's activators do).
    /// </summary>
    internal class ReferenceObjectActivator : IReferenceObjectActivator
    {
        protected readonly AnimationNameConvention _animationConvention;
        protected GameComponent _referencedObject;
        protected IMovableReferenceRenderer _render;
        protected Vector2D _offset;

        public ReferenceObjectActivator(AnimationNameConvention animationConvention)
        {
            _animationConvention = animationConvention;
        }

        public virtual void Initialize(GameComponent referencedObject, IMovableReferenceRenderer render, Vector2D offset, SceneVersion version)
        {
            _render = render;
            _offset = offset;
            var container = referencedObject.GetParent();
            var referenceModel = MovableReferenceFactory.CreateReferenceModelObject(referencedObject.Game, version);
            container.RemoveChild(referencedObject);
            referenceModel.AddChild(referencedObject);
            container.AddChild(referenceModel);
            _referencedObject = referenceModel;
        }

        public virtual void Start(Vector2D startPosition, Vector2D endPosition, int duration)
        {
            if (_referencedObject == null)
            {
                return;
            }

            if (_render.RenderedObjects.Count == 0)
            {
                _referencedObject.GetChildren()[0].PostStateMachineEvent(_animationConvention.GetStartStateName());
            }

            _render.RenderedObjects.Add(new ReferenceSceneObject
            {
                SceneObject = _referencedObject,
                StartPosition = startPosition - _offset,
                EndPosition = endPosition - _offset,
                Duration = duration
            });
        }

        public virtual void Stop(Vector2D startPosition)
        {
            if (_referencedObject == null)
            {
                return;
            }

            var start = startPosition - _offset;
            var flights = _render.RenderedObjects.Where(flight => flight.StartPosition.X == start.X && flight.StartPosition.Y == start.Y).ToList();
            if (flights.Count == 0)
            {
                return;
            }

            flights.ForEach(flight => _render.RenderedObjects.Remove(flight));
            if (_render.RenderedObjects.Count == 0)
            {
                _referencedObject.GetChildren()[0].PostStateMachineEvent(_animationConvention.GetStopStateName());
            }
        }

        public virtual void Deinitialize()
        {
            _render?.RenderedObjects.Clear();
            _referencedObject = null;
        }
    }
}
