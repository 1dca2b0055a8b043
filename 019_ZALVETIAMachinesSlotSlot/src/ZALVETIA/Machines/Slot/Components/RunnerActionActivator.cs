using System.Threading;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Plays a runner component's animation on the scene's frames, holding the runner's awaiter until it has played
    /// (or the slot's token cancels it); an animation started while one plays stops that one first.
    /// </summary>
    public class RunnerActionActivator
    {
        private readonly GameComponent _scene;
        private readonly CancellationToken _token;
        private ActionActivator _activator;
        private Awaiter _awaiter;
        private CancellationTokenRegistration _registration;

        public RunnerActionActivator(GameComponent scene, CancellationToken token)
        {
            _scene = scene;
            _token = token;
        }

        public void Start(AbstractIntervalAction action, Awaiter awaiter)
        {
            Stop();
            _awaiter = awaiter;
            _awaiter?.AddRef();
            _activator = new ActionActivator(_scene.GetFramePulse(), action);
            _activator.Ended += Stop;
            _registration = _token.Register(Stop);
            _activator.Start();
        }

        /// <summary>Stops the animation playing, and lets its awaiter go.</summary>
        public void Stop()
        {
            var activator = _activator;
            var awaiter = _awaiter;
            _activator = null;
            _awaiter = null;
            _registration.Dispose();
            if (activator != null)
            {
                activator.Ended -= Stop;
                activator.Stop();
            }
            awaiter?.Release();
        }
    }
}
