/*
 * Drives value interpolations from a frame pulse through one ActionActivator owned by the
 * instance. Each method builds an InterpolateIntervalAction, wires the caller's value callback and
 * an optional time function or completion hook, then assigns it as the activator's Action and
 * starts it. A later call therefore replaces the action the activator holds. The async variants
 * expose completion as a Task, and Dispose stops the activator.
 */
using System.Threading.Tasks;
using Evtero.Utils;
using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
namespace Evtero.Ext.Utils{
    public class Animator : IDisposable {
        private readonly ActionActivator _activator;

		/// <param name="pulser">The pulse source. </param>
        public Animator(IFramePulse pulser)
		{
            _activator = new ActionActivator (pulser) ;
		}

        public void LinearInterpolation(float time, float from, float to, Action<float> action, Func<float, float, float, float> timeFunc=null)
        {
            var a = new InterpolateIntervalAction<float>().WithParameters(time, from, to,
                MathHelper.LinearInterpolation);
            // WithTimeFunction takes a one-argument function, so the caller's three-argument
            // easing is adapted by fixing its extra arguments to 0 and 1.
            if (timeFunc != null) { a.WithTimeFunction(r => timeFunc(r, 0, 1)); }
            a.ValueChange += action;
            _activator.Action = a;
            _activator.Start();
        }

        public void LinearInterpolationWithDone(float time, float from, float to, Action<float> action, Func<float, float, float, float> timeFunc=null,
            Action onDone = null)
        {
            var a = new InterpolateIntervalAction<float>().WithParameters(time, from, to,
                MathHelper.LinearInterpolation);
            if (timeFunc != null) { a.WithTimeFunction(r => timeFunc(r, 0, 1)); }
            a.ValueChange += action;
            // Done is always subscribed, and the wrapper forwards only when onDone was given, so a
            // null onDone is harmless.
            a.Done += () =>
            {
                if (onDone != null)
                {
                    onDone();
                }
            };
            _activator.Action = a;
            _activator.Start();
        }

        /// <summary>
        /// The caller supplies how to blend two T values at a progress fraction.
        /// </summary>
        public void LinearInterpolation<T>(float time, T from, T to, Action<T> action,
            Func<T, T, float, T> interpolationFunc, Func<float, float, float, float> timeFunc = null)
            where T : IEquatable<T>
        {
            var a = new InterpolateIntervalAction<T>().WithParameters(time, from, to, interpolationFunc);
            if (timeFunc != null) { a.WithTimeFunction(r => timeFunc(r, 0, 1)); }
            a.ValueChange += action;
            _activator.Action = a;
            _activator.Start();
        }
        

        /// <summary>
        /// Interpolates with the given functions of value and time; the task ends when the
        /// interpolation is done.
        /// </summary>
        public Task CustomInterpolationAsync(float time, float from, float to, Action<float> action,
            Func<float, float, float, float> interpolationFunc, Func<float, float> timeFunc)
        {
            // Continuations run asynchronously, so code awaiting the task does not run inline
            // inside the Done callback. TrySetResult also ignores any repeated Done.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var a = new InterpolateIntervalAction<float>().WithParameters(time, from, to, interpolationFunc).WithTimeFunction(timeFunc);
            a.ValueChange += action;
            a.Done += () => done.TrySetResult(true);
            _activator.Action = a;
            _activator.Start();
            return done.Task;
        }

        /// <summary> A linear interpolation as a task that ends when it is done. </summary>
        public Task LinearInterpolationAsync(float time, float from, float to, Action<float> action)
        {
            // The identity time function keeps progress linear.
            return CustomInterpolationAsync(time, from, to, action, MathHelper.LinearInterpolation, t => t);
        }

        /// <summary>
        /// Stops whatever action the activator is currently running.
        /// </summary>
        public void Dispose() {
            if (this._activator != null) {
                _activator.Stop ();
            }
        }   }
}
