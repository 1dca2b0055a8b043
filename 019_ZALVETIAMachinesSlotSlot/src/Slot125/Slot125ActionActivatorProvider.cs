using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot125
{
    /// <summary>
    /// Runs actions side by side on the frame pulse, each in an activator of its own (one that has ended is used again),
    /// and pauses or stops all of them together; an action's finish callback runs when it ends.
    /// </summary>
    internal class Slot125ActionActivatorProvider
    {
        private readonly IFramePulse _framePulse;
        private readonly List<ActionActivator> _activators = new List<ActionActivator>();
        private bool _paused;

        public Slot125ActionActivatorProvider(IFramePulse framePulse)
        {
            _framePulse = framePulse;
        }

        public void StartAction(AbstractIntervalAction action, Action onFinish = null)
        {
            var activator = _activators.Find(a => !a.Started);
            if (activator == null)
            {
                activator = new ActionActivator(_framePulse);
                _activators.Add(activator);
            }

            activator.Action = onFinish == null ? action : new SequenceInterval(action, new FuncIntervalAction(onFinish, true));
            activator.Pause = _paused;
            activator.Start();
        }

        public void Pause(bool pause)
        {
            _paused = pause;
            _activators.ForEach(activator => activator.Pause = pause);
        }

        public void Stop()
        {
            _activators.ForEach(activator => activator.Stop());
        }
    }
}
