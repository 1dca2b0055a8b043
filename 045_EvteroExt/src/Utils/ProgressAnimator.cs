/*
 * Animates a double progress value toward successive targets and reports each intermediate value
 * through a callback. Each Animate call disposes any running Animator. It interpolates only upward
 * moves and jumps straight to the target otherwise. It then records the target as the start for
 * the next call.
 */
using Evtero.Utils;
using System;

namespace Evtero.Ext.Utils{
    public class ProgressAnimator : IDisposable
    {
        private readonly IFramePulse _framePulse;
        private readonly Action<double> _valueChangedAction;
        private readonly Action _onStart;
        private readonly Action _onEnd;
        /// <summary>
        /// Holds the previous target, not the last value shown, so an interrupted animation's next
        /// call starts from its intended end.
        /// </summary>
        private double _lastValue;

        private Animator _animator;

        public ProgressAnimator(IFramePulse framePulse , double initialValue, Action<double> valueChangedAction, 
            Action onStart = null, Action onEnd = null)
        {
            _framePulse = framePulse;
            _lastValue = initialValue;
            _valueChangedAction = valueChangedAction;
            _onStart = onStart;
            _onEnd = onEnd;
        }

        public void Animate(double to,float time)
        {
            // Dispose the Animator object is the object has been created before.
            if (_animator != null){
                _animator.Dispose();
                _animator = null;
            }
            if (_onStart != null){
                _onStart();
            }
            var diff = to - _lastValue;
            if (diff > 0){
                // Copy the start, because _lastValue is overwritten below before any frame runs.
                // For example, going from 2 to 5 interpolates the offset 0 to 3 and reports 2 + f.
                var last = _lastValue;
                _animator = new Animator(_framePulse);
                _animator.LinearInterpolation<double>(time, 0d, diff, f =>{
                    var currentValue = last + f;
                    _valueChangedAction(currentValue);
                    if (_onEnd != null){
                        // A tolerance compare, because the final interpolated value may not equal
                        // the target exactly.
                        if (Math.Abs(currentValue - to) < 0.00001f){
                            _onEnd();
                        }
                    }
                }, MathHelper.LinearInterpolation);
            } else{
                // Decreasing or unchanged targets are reported at once. For example, 5 to 1 calls
                // back with 1 and then onEnd.
                _valueChangedAction(to);
                if (_onEnd != null){
                    _onEnd();
                }
            }
            _lastValue = to;
        }

        public void Dispose()
        {
            if (_animator != null)
            {
                _animator.Dispose();
            }
        }
    }
}
