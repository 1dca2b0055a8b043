/*
 * Drives one action from a frame pulse. Start begins the action and subscribes to FramePulsate,
 * and each pulse steps the action unless Pause is set. When a step reports completion, the
 * activator unsubscribes and raises Ended. Stop only unsubscribes and leaves the action running,
 * while End forces the action to end, unsubscribes and raises Ended.
 */
using System;
using Evtero.Actions;

namespace Evtero.Actions
{
    public class ActionActivator
    {
        private readonly IFramePulse _pulse;
        private AbstractAction _action;
        private bool _started;

        public event Action Ended;

        public ActionActivator(IFramePulse pulse, AbstractAction action = null)
        {
            _pulse = pulse;
            _action = action;
        }

        public bool Pause { get; set; }
        public AbstractAction Action
        {
            get
            {
                return _action;
            }
            set
            {
                // Replacing the action first unsubscribes, so the old action is no longer stepped.
                // The new action is not begun until Start.
                Stop();
                _action = value;
            }
        }

        public bool Started
        {
            get
            {
                return _started;
            }
        }

        public void Start()
        {
            // A second Start while running is ignored, so OnUpdate is never subscribed twice.
            if (!_started && _action != null)
            {
                _action.Begin();
                _pulse.FramePulsate += OnUpdate;
                _started = true;
            }

        }

        public void Stop()
        {
            if (_started)
            {
                _pulse.FramePulsate -= OnUpdate;
                _started = false;
            }
        }

        public void End()
        {
            _action.End();
            Stop();
            if (Ended != null)
            {
                Ended();
            }
        }

        protected void OnUpdate(float frameTime)
        {
            if (_started && !Pause)
            {
                if (_action.Step(frameTime))
                {
                    Stop();
                    if (Ended != null)
                    {
                        Ended.Invoke();
                    }
                }
            }
        }

    }
}
