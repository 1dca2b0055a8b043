using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;

namespace ZALVETIA.Machines.Slot.Components.ReelsEffects
{
    /// <summary>
    /// Shakes the slot's scene (or the node of the id given) while an effect plays: every
    /// <c>frequency</c> ms for <c>duration</c> ms it is moved off its place by up to <c>maxOffset</c> in each
    /// direction, then put back (146's builder gives its frequency, the hippo's time and its maximum shake
    /// offset; the node's id, null there, is a reading of its last argument).
    /// </summary>
    public class ShakeEffectBackgroundComponent : SlotComponent, IReelsEffect
    {
        private readonly int _frequency;
        private readonly int _duration;
        private readonly int _maxOffset;
        private readonly string _targetId;
        private readonly Random _random = new Random();
        private GameComponent _target;

        public ShakeEffectBackgroundComponent(int frequency, int duration, int maxOffset, string targetId = null)
        {
            _frequency = Math.Max(1, frequency);
            _duration = duration;
            _maxOffset = maxOffset;
            _targetId = targetId;
        }

        public override void Initialize()
        {
            base.Initialize();
            _target = _targetId == null ? MachineEnvironment.SlotScene : MachineEnvironment.SlotScene.BfSearch(_targetId);
        }

        public AbstractIntervalAction GetEffectAction()
        {
            if (_target == null)
            {
                return new EmptyIntervalAction(_duration);
            }

            var transform = _target.GetTransformModel();
            var origin = transform.Position;
            var steps = new List<AbstractIntervalAction>();
            for (var time = 0; time < _duration; time += _frequency)
            {
                steps.Add(new FuncIntervalAction(() => transform.Position = origin + new Vector2D(NextOffset(), NextOffset())));
                steps.Add(new EmptyIntervalAction(Math.Min(_frequency, _duration - time)));
            }
            steps.Add(new FuncIntervalAction(() => transform.Position = origin));
            return new SequenceInterval(steps);
        }

        private float NextOffset()
        {
            return _random.Next(-_maxOffset, _maxOffset + 1);
        }
    }
}
