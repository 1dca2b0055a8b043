/*
 * Fly object control that moves itself between two scene nodes and switches its state machine
 * between show and default around the flight. FlyAnimation only builds the sequence, and nothing
 * moves until the returned action runs.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.FlyingGem.Ui
{
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using Evtero.Ext.Actions.Move;
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources;
    using Slots.Common.Scene.Resources.Slot;
    using Slots.Common.Screen;
    using System;
    using System.Collections.Generic;

    [NotUniquePerMoment(20)]
    [DynamicSlotResource("slot/fly_icon/icon_fly_{11}.object")]
    public class Slot442FlyObjectControl : UiControl
    {
        private const int FlyDuration = 625;
        private ControlNode _internalStatesNode;
        private List<int> _interpolationValues;
        private Random _random;
        private int _interpolationDelay;

        public Slot442FlyObjectControl(AbstractNode rootNode) : base(rootNode)
        {
            _interpolationDelay = 100;
            _random = new Random();
            _interpolationValues = new List<int>() { _interpolationDelay, -_interpolationDelay };
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            _internalStatesNode = _sceneObject as ControlNode;
        }

        public AbstractIntervalAction FlyAnimation(AbstractNode origin, AbstractNode destination)
        {
            _interpolationDelay = GetValue();
            // A 625 ms move with linear interpolation from the origin's center to the
            // destination's center.
            var flyAction = new MoveToObjectCenter(origin, destination)
                .WithDuration(FlyDuration)
                .WithInterpolateFunction(Vector2D.LinearInterpolation);

            // The show event fires as the move starts, and default is posted only after the move
            // has finished, so it follows the landing.
            return new SequenceInterval(
                new ParallelInterval(
                    new FuncIntervalAction(() =>
                        {
                            _internalStatesNode.PostStateMachineEvent("show");
                        }
                    ), flyAction
                ), new FuncIntervalAction(() =>
                 {
                     _internalStatesNode.PostStateMachineEvent("default");
                 })
            );
        }

        private int GetValue()
        {
            // Random.Next excludes its upper bound, so with two entries it picks index 0 or 1 with
            // equal chance.
            return _interpolationValues[_random.Next(0, _interpolationValues.Count)];
        }
    }
}
