using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// Plays actions on a frame pulse and tells when each has ended. A cancelled token (the slot's, when given) or
    /// End stops the running actions; their tasks are then cancelled.
    /// </summary>
    public class ActionLauncher : IDisposable
    {
        private readonly IFramePulse _pulse;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Dictionary<ActionActivator, TaskCompletionSource<bool>> _running =
            new Dictionary<ActionActivator, TaskCompletionSource<bool>>();
        private CancellationTokenRegistration _registration;
        private bool _pause;

        public ActionLauncher(IFramePulse pulse, CancellationTokenSource cancellationTokenSource = null)
        {
            _pulse = pulse;
            _cancellationTokenSource = cancellationTokenSource;
            if (cancellationTokenSource != null)
            {
                _registration = cancellationTokenSource.Token.Register(End);
            }
        }

        /// <summary>Whether an action is playing.</summary>
        public bool Started => _running.Count > 0;

        /// <summary>Holds the running actions, and the ones started while it holds, where they stand.</summary>
        public bool Pause
        {
            get => _pause;
            set
            {
                _pause = value;
                foreach (var activator in _running.Keys)
                {
                    activator.Pause = value;
                }
            }
        }

        /// <summary>Plays the action; the task ends with it.</summary>
        public Task StartActionAsync(AbstractIntervalAction action)
        {
            if (_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested)
            {
                return Task.FromCanceled(_cancellationTokenSource.Token);
            }
            var completion = new TaskCompletionSource<bool>();
            var activator = new ActionActivator(_pulse, action) { Pause = _pause };
            activator.Ended += () =>
            {
                _running.Remove(activator);
                completion.TrySetResult(true);
            };
            _running.Add(activator, completion);
            activator.Start();
            return completion.Task;
        }

        /// <summary>Plays the actions one after another; the task ends with the last of them.</summary>
        public Task StartActionsAsync(IEnumerable<AbstractIntervalAction> actions)
        {
            var sequence = actions.ToArray();
            return sequence.Length == 0 ? Task.CompletedTask : StartActionAsync(new SequenceInterval(sequence));
        }

        /// <summary>Stops every running action; their tasks are cancelled.</summary>
        public void End()
        {
            foreach (var pair in _running.ToList())
            {
                _running.Remove(pair.Key);
                pair.Key.Stop();
                pair.Key.Action.End();
                pair.Value.TrySetCanceled();
            }
        }

        public void Dispose()
        {
            _registration.Dispose();
            End();
        }
    }
}
