/*
 * Runs a callback once when an action finishes. The action-and-callback constructor subscribes to
 * Done, and the handler unsubscribes before invoking the callback. The state-based constructor
 * only stores the action and the state.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using System;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public sealed class SequenceActionHelper
    {
        private readonly AbstractAction m_action;
        private readonly Action Done;
        private BaseState sm;
        private string nextStateKey;

        public SequenceActionHelper(AbstractAction action, Action ondone)
        {
            m_action = action;
            Done = ondone;
            m_action.Done += ActionOnDone;
        }

        public SequenceActionHelper(AbstractAction abstractIntervalAction, BaseState sm, string nextStateKey)
        {
            m_action = abstractIntervalAction;
            this.sm = sm;
        }

        void ActionOnDone()
        {
            m_action.Done -= ActionOnDone;
            Done.Invoke();
        }
    }
}
