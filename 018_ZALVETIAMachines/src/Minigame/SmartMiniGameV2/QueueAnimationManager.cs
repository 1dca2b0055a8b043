/*
 * Runs queued actions one at a time, keeping the running entry at the head of the queue until it
 * signals that it has ended. An entry starts when it is added to an empty queue, or when the entry
 * before it ends and Dequeue runs the next one. Default entries end as soon as their action
 * returns. Manageable entries end on the first Done of their AbstractAction. ExecuterMachine
 * entries end when the shared executor raises OnExecuteEnded.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class QueueAnimationManager
    {
        private readonly StateMachineExecute m_stateMachineExecute;
        /// <summary>
        /// Each tuple holds the action to run, an optional AbstractAction whose Done ends the
        /// entry, and the end mode.
        /// </summary>
        private readonly Queue<Tuple<Action, AbstractAction, ActionType>> m_queue = new Queue<Tuple<Action, AbstractAction, ActionType>>();

        public int Count
        {
            get { return m_queue.Count; }
        }

        public QueueAnimationManager(StateMachineExecute stateMachineExecute)
        {
            m_stateMachineExecute = stateMachineExecute;
        }

        public void AddToQueue(Action action, ActionType actionType = ActionType.Default)
        {
            m_queue.Enqueue(new Tuple<Action, AbstractAction, ActionType>(action, null, actionType));
            Start();
        }

        public void AddToQueue(Action action, AbstractAction abstractAction)
        {
            m_queue.Enqueue(new Tuple<Action, AbstractAction, ActionType>(action, abstractAction, ActionType.Manageable));
            Start();
        }

        private void Start()
        {
            // A count of 1 means the queue was empty before this entry, so nothing is running yet
            // and it starts now.
            if (m_queue.Count == 1)
            {
                RunQueue();
            }
        }

        public void Destroy()
        {
            // Clearing the queue makes a later end signal from the running entry hit Dequeue's
            // empty check and do nothing.
            m_queue.Clear();
        }

        public void RegisterAbstractAction(AbstractAction abstractAction)
        {
            // One-shot subscription: the first Done advances the queue.
            EventUtils.SubscribeFireOnceEvent(a => abstractAction.Done += a, a => abstractAction.Done -= a, Dequeue);
        }

        private void RunQueue()
        {
            if (m_queue.Count <= 0)
            {
                return;
            }

            var actionInfo = m_queue.Peek();

            switch (actionInfo.Item3)
            {
                case ActionType.ExecuterMachine:
                    // Subscribes before invoking, so an end raised during the action is still
                    // caught.
                    m_stateMachineExecute.OnExecuteEnded += StateMachineExecuteOnOnExecuteEnded;
                    actionInfo.Item1();
                    break;
                case ActionType.Manageable:
                    if (actionInfo.Item2 != null)
                    {
                        RegisterAbstractAction(actionInfo.Item2);
                    }
                    // A Manageable entry with no AbstractAction advances only if
                    // RegisterAbstractAction is called for it separately.
                    actionInfo.Item1();
                    break;
                default:
                    // Default entries have no end signal and advance immediately.
                    actionInfo.Item1();
                    Dequeue();
                    break;
            }
        }

        private void Dequeue()
        {
            if (m_queue.Count == 0)
            {
                return;
            }

            // Removes the finished head, then runs the next entry, if any.
            m_queue.Dequeue();

            RunQueue();
        }

        private void StateMachineExecuteOnOnExecuteEnded(object sender, ExecuteArgs executeArgs)
        {
            m_stateMachineExecute.OnExecuteEnded -= StateMachineExecuteOnOnExecuteEnded;
            Dequeue();
        }
    }
}
