/*
 * Subscribes to one state's Entered and Exited events and appends "[id] Entered" or "[id] Exited"
 * to a change list shared with other listeners. Dispose unsubscribes both handlers, which stops
 * the recording.
 */
using System;
using System.Collections.Generic;
using Communicator.Core;
using Evtero.Fsm;

namespace Communicator.Listener
{
    internal class StateListener: IDisposable
    {
        private readonly AbstractState _sm;
        /// <summary>
        /// Owned by the caller; several listeners append to this same list.
        /// </summary>
        private readonly List<SceneObjectStateChange> _changeList;

        public StateListener(AbstractState sm, List<SceneObjectStateChange> changeList)
        {
            _sm = sm;
            _changeList = changeList;
            sm.Entered += OnEntered;
            sm.Exited += OnExited;
        }

        private void OnExited()
        {
            _changeList.Add(new SceneObjectStateChange{Text = $"[{_sm.Id}] Exited"});
        }

        private void OnEntered()
        {
            _changeList.Add(new SceneObjectStateChange { Text = $"[{_sm.Id}] Entered" });
        }

        public void Dispose()
        {
            _sm.Entered -= OnEntered;
            _sm.Exited -= OnExited;
        }
    }
}
