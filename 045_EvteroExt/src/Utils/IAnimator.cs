/*
 * Declares a disposable contract for transitioning a value over a given time, passing each value
 * to a callback.
 */
using System;
using System.Threading.Tasks;
namespace Evtero.Ext.Utils
{
    public interface IAnimator : IDisposable
    {
        void LinearInterpolation(float time, float from, float to, Action<float> action, Func<float, float> timeFunc = null);
        /// <summary>
        /// Takes long endpoints and returns an awaitable Task.
        /// </summary>
        Task LinearInterpolationAsync(float time, long from, long to, Action<long> action, Func<float, float> timeFunc = null);
        void LinearInterpolationWithDone(float time, float from, float to, Action<float> action, Func<float, float> timeFunc = null, Action onDone = null);
        /// <summary>
        /// The caller supplies the function that combines both endpoints and a float.
        /// </summary>
        void Interpolation<T>(float time, T from, T to, Action<T> action, Func<T, T, float, T> interpolationFunc, Func<float, float> timeFunc = null) where T : IEquatable<T>;
    }
}
