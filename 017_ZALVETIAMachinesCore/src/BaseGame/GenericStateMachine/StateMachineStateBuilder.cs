/*
 * Wraps one state so callers can chain entry and exit callbacks. When the state has an enter
 * action, the callback is deferred. On entry it waits for that action's Done event, and on exit
 * for the state's Finished event. The wait is set up through add and remove delegates; when there
 * is no enter action, the callback runs at once.
 */
using System;
using Evtero.Ext.Utils;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineStateBuilder : IStateMachineStateBuilder
    {
        private readonly ExclusiveState _stm;
        private readonly BaseState _state;
        
        public StateMachineStateBuilder(ExclusiveState stm, BaseState state)
        {
            _stm = stm;
            _state = state;
        }

        public IStateMachineStateBuilder SubscribeOnEntered(Action action)
        {
            // Each call adds another handler, so two calls run both callbacks on every entry.
            _state.Entered += () =>
            {
                if (_state.EnterAction != null)
                {
                    EventUtils.SubscribeFireOnceEvent(e => _state.EnterAction.Done += e,e => _state.EnterAction.Done -= e, action);
                }
                else
                {
                    action?.Invoke();
                }
            };
            
            return this;
        }

        public IStateMachineStateBuilder SubscribeOnExited(Action action)
        {
            _state.Exited += () =>
            {
                if (_state.EnterAction != null)
                {
                    EventUtils.SubscribeFireOnceEvent(e => _state.Finished += e,e => _state.Finished -= e, action);
                }
                else
                {
                    action?.Invoke();
                }
            };
            return this;
        }
    }
}
