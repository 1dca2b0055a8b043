/*
 * Holds the respins state machine's feature transitions until the registered feature handlers are
 * done. AddFeatureHandler and RemoveFeatureHandler messages keep a handler count per feature id.
 * When StopToFeature or InitToFeatureRecovery needs its animation, CreateWaitAction returns an
 * empty action if no handlers are registered. Otherwise it blocks state machine events and returns
 * a WaitAction that unblocks them once, when it is done. Removing the last handler of all features
 * marks that WaitAction to be skipped.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine
{
    using System.Collections.Generic;
    using Machines.Slot;
    using Machines.Slot.Components;
    using Machines.Slot.Events;
    using Shared.Slot.Events.FeatureEvents;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;

    public class FeatureStateListenerComponent : ListenerSlotComponent,
                                                 IListener<AddFeatureHandler>,
                                                 IListener<RemoveFeatureHandler>
    {
        private FeatureRespinStateMachine<SpinResponse> _stateMachine;
        private readonly IDictionary<string, int> _handlers =
            new Dictionary<string, int>();
        private WaitAction _waitAction;

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // _stateMachine is set only here, so this must have run before Initialize dereferences
            // it.
            return _stateMachine = MachineEnvironment.GetGameStateMachine<FeatureRespinStateMachine<SpinResponse>>();
        }

        public override void Initialize()
        {
            base.Initialize();
            _stateMachine.StopToFeature.SetLazyAnimation(CreateWaitAction);
            _stateMachine.InitToFeatureRecovery.SetLazyAnimation(CreateWaitAction);
        }

        /// <summary>
        /// Runs lazily when the transition animation starts, so the handler count is read at that
        /// moment.
        /// </summary>
        private AbstractIntervalAction CreateWaitAction()
        {
            if (_handlers.Count == 0)
            {
                return new EmptyIntervalAction();
            }
            _stateMachine.BlockEvents = true;
            _waitAction = new WaitAction();
            Utils.SubscribeFireOnceEvent(action => _waitAction.Done += action,
                                         action => _waitAction.Done -= action,
                                         () => _stateMachine.BlockEvents = false);
            return _waitAction;
        }

        /// <summary>
        /// Duplicate adds for one id stack: two adds of "x" give a count of 2, which then needs two
        /// removes.
        /// </summary>
        public void Handle(AddFeatureHandler message)
        {
            int count;
            if (_handlers.TryGetValue(message.FeatureId, out count))
            {
                _handlers[message.FeatureId] = count + 1;
                return;
            }
            _handlers.Add(message.FeatureId, 1);
        }

        /// <summary>
        /// Removes for an unregistered id are ignored.
        /// </summary>
        public void Handle(RemoveFeatureHandler message)
        {
            int count;
            if (!_handlers.TryGetValue(message.FeatureId, out count))
            {
                return;
            }

            if (count == 1)
            {
                _handlers.Remove(message.FeatureId);
                // Passes true only when no feature has handlers left; removing the last handler of
                // one feature while others remain passes false.
                UpdateWaitingAction(_handlers.Count == 0);
                return;
            }
            var subtraction = _handlers[message.FeatureId];
            _handlers[message.FeatureId] = subtraction - 1;
        }

        private void UpdateWaitingAction(bool isDone)
        {
            if (_waitAction != null)
            {
                _waitAction.Skip = isDone;
            }
        }
    }
}
