using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>
    /// A reel animation drawn by reference: the scene's shared node of the animation asked for (the icon index its
    /// callers give, 122's feature animations) is drawn over each reel that plays it, by the render it is given, at
    /// the reel's place less the offset; the node plays its start state as its first reel starts and its stop state
    /// as its last one stops (a reading of 122's reference activators).
    /// </summary>
    internal class ReferenceAnticipatorsActivator : IReelAnimationActivator
    {
        private readonly IDictionary<int, GameComponent> _sceneObjects;
        private readonly AnimationNameConvention _nameConvention;
        private readonly IReferenceAnticipatorsRender _render;
        private readonly Vector2D _offset;
        private readonly Dictionary<(int Reel, int Animation), ReferenceAnticipator> _playing =
            new Dictionary<(int Reel, int Animation), ReferenceAnticipator>();

        public ReferenceAnticipatorsActivator(IDictionary<int, GameComponent> sceneObjects,
            AnimationNameConvention nameConvention, IReferenceAnticipatorsRender render, Vector2D offset)
        {
            _sceneObjects = sceneObjects;
            _nameConvention = nameConvention;
            _render = render;
            _offset = offset;
        }

        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        {
            _playing.Clear();
            _render.Anticipators.Clear();
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (!_sceneObjects.TryGetValue(iconIndex, out var sceneObject) || sceneObject == null
                || _playing.ContainsKey((reelNumber, iconIndex)))
                return;

            var anticipator = new ReferenceAnticipator { Anticipator = sceneObject, Position = ReelPosition(reelNumber) - _offset };
            if (!_playing.Keys.Any(key => key.Animation == iconIndex))
                sceneObject.PostStateMachineEvent(_nameConvention.GetStartStateName());
            _playing[(reelNumber, iconIndex)] = anticipator;
            _render.Anticipators.Add(anticipator);
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (!_playing.TryGetValue((reelNumber, iconIndex), out var anticipator))
                return;

            _playing.Remove((reelNumber, iconIndex));
            _render.Anticipators.Remove(anticipator);
            if (!_playing.Keys.Any(key => key.Animation == iconIndex))
                anticipator.Anticipator.PostStateMachineEvent(_nameConvention.GetStopStateName());
        }

        /// <summary>The length of the animation's start state in milliseconds; 0 where it has none.</summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (!_sceneObjects.TryGetValue(iconIndex, out var sceneObject) || sceneObject == null)
                return 0;
            var state = sceneObject.GetStateMachine()?.FindStateById<Evtero.Fsm.BaseState>(_nameConvention.GetStartStateName());
            return state?.EnterAction is AbstractIntervalAction action ? action.DurationInMilliseconds : 0;
        }

        /// <summary>A reel's place in its engine: its column, one symbol's width each (the top of the reels).</summary>
        private Vector2D ReelPosition(int reelNumber)
        {
            return new Vector2D(Engine.ReelConfig.SymbolSize.X * reelNumber, 0);
        }
    }
}
