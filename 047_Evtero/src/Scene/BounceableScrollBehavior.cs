/*
 * Drives kinetic scrolling with elastic edges: Down, Move and Up feed pointer samples, and a
 * frame-pulse handler carries the motion on after release until it settles. Positions lie in
 * offset space between the negative bound in _delta and zero, and are negated when reported
 * through ChangePosition. Move and Up build a velocity from pointer deltas, damped by edge
 * resistance; in the Scrolled state each frame decays it, steps the position and springs it back
 * inside the bounds. SetParams sets those bounds, so it has to run before scrolling.
 */
using Evtero;
using Evtero.Components;
using Evtero.Events;
using System;

using Evtero.Scene;
using Evtero.Utils;
namespace Evtero.Scene
{
    public class BounceableScrollBehavior : ScrollBehavior
    {
        private enum State
        {
            Idle,
            Moved,
            Scrolled
        }

        private readonly IFramePulse _pulse;
        private readonly Action<float> _onUpdateDelegate;

        /// <summary>
        /// Lower scroll bound per axis: scroll size minus content size when the content is larger,
        /// else zero; the upper bound is always zero.
        /// </summary>
        private Vector2D _delta;
        private Vector2D _currPos;
        /// <summary>
        /// Used as a velocity in units per second: Calculate advances the position by it times the
        /// step in seconds.
        /// </summary>
        private Vector2D _acceleration;
        private State _state;
        private bool _hScrolled;
        private bool _vScrolled;

        public float Sensitivity;
        public float AccelEpsilon;
        public float SpringStiffness;
        public float Damping;
        public float Resistance;

        public BounceableScrollBehavior(IFramePulse pulse)
        {
            _pulse = pulse;
            _onUpdateDelegate = OnUpdate;
            SpringStiffness = 6;
            Damping = 2;
            Resistance = 200;
            AccelEpsilon = 0.1f;
            Sensitivity = 1;
            _state = State.Idle;
        }
        public override void Cancel()
        {
            _pulse.FramePulsate -= _onUpdateDelegate;
            _acceleration = Vector2D.Zero;
            _state = State.Idle;
        }

        public override void Down(Vector2D position)
        {
            _pulse.FramePulsate -= _onUpdateDelegate;
            _currPos = position;
            _acceleration = Vector2D.Zero;
            _state = State.Moved;
            _pulse.FramePulsate += _onUpdateDelegate;
        }

        public override void Move(Vector2D position, float dx, float dy, float dt)
        {
            if (_state == State.Moved)
            {
                Vector2D cc = Vector2D.Zero;
                if (_hScrolled)
                {
                    // The resistance factor shrinks the pointer delta once the position is past an
                    // edge and still moving outward, so dragging gets heavier the further it
                    // overshoots.
                    cc.X = CalculateResistance(position.X, dx, _delta.X, 0, Resistance) * dx;
                }
                if (_vScrolled)
                {
                    cc.Y = CalculateResistance(position.Y, dy, _delta.Y, 0, Resistance) * dy;
                }
                _currPos = position + cc;
                Vector2D.Multiply(ref cc, Sensitivity, out cc);
                // Turns a per-sample delta into a per-second rate; dt is taken as milliseconds and
                // floored at 1 to avoid dividing by zero, so a 16 ms sample scales the delta by
                // 62.5.
                float lookupTime = 1000 / Math.Max(dt, 1);
                _acceleration += cc * lookupTime;
                OnChangePosition(new Vector2D(-_currPos.X, -_currPos.Y));
            }
        }

        public override void Up(Vector2D position, float dx, float dy, float dt)
        {
            if (_state == State.Moved)
            {
                float lookupTime = 1000 / Math.Max(dt, 1);
                Vector2D cc = Vector2D.Zero;
                if (_hScrolled)
                {
                    cc.X = CalculateResistance(position.X, dx, _delta.X, 0, Resistance) * dx * lookupTime;
                }
                if (_vScrolled)
                {
                    cc.Y = CalculateResistance(position.Y, dy, _delta.Y, 0, Resistance) * dy * lookupTime;
                }
                Vector2D.Multiply(ref cc, Sensitivity, out cc);
                _acceleration += cc;
                _state = State.Scrolled;
            }
        }

        private void OnUpdate(float time)
        {
            if (_state == State.Moved)
            {
                // While the pointer is still down, momentum halves every frame, so a finger held
                // still before release leaves little velocity for the flick.
                _acceleration *= 0.5f;
            }
            else if (_state == State.Scrolled)
            {
                // The same fields are passed as in and out, so Decelerate reads and writes
                // _currPos and _acceleration through one reference each.
                if (Decelerate(time, in _delta, in _currPos, in _acceleration, out _currPos, out _acceleration))
                {
                    _state = State.Idle;
                    _pulse.FramePulsate -= _onUpdateDelegate;
                    OnScrollFinished();
                }
            }
        }

        public override void SetParams(in Size scrollSize, in Size contentSize)
        {
            _delta.X = contentSize.Width <= scrollSize.Width ? 0 : scrollSize.Width - contentSize.Width;
            _delta.Y = contentSize.Height <= scrollSize.Height ? 0 : scrollSize.Height - contentSize.Height;
            _hScrolled = contentSize.Width > scrollSize.Width;
            _vScrolled = contentSize.Height > scrollSize.Height;
        }

        protected virtual bool Decelerate(float dt, in Vector2D delta, in Vector2D currPos, in Vector2D acceleration, out Vector2D newPos, out Vector2D newAccel)
        {
            // Frame time is taken as milliseconds and clamped to 1..100 before conversion to
            // seconds, so a long stall advances the motion by at most a tenth of a second.
            dt = MathHelper.Clamp(dt, 1, 100);

            bool x = Calculate(currPos.X, acceleration.X, delta.X, 0, dt / 1000, out newPos.X, out newAccel.X);
            bool y = Calculate(currPos.Y, acceleration.Y, delta.Y, 0, dt / 1000, out newPos.Y, out newAccel.Y);

            // When called from OnUpdate, currPos aliases the out position, so this reports the
            // position just computed, negated into the listener's sign.
            OnChangePosition(currPos * -1);

            return !(x | y);
        }

        /// <summary>
        /// Returns true while the axis is still moving. Damping scales the velocity by 1 -
        /// Damping*dt, so 1000 becomes 968 at dt 0.016; the stepped position, if outside [min,
        /// max], is pulled toward the nearer bound, so 30 past zero with SpringStiffness 6 becomes
        /// 27.12 and s holds the 2.88 removed.
        /// </summary>
        protected bool Calculate(float pos, float accel, float min, float max, float dt, out float newPos, out float newAccel)
        {
            var r = CalculateResistance(pos, accel, min, max, Resistance);
            newAccel = CalculateSpring(accel, 0, 0, Damping, dt) * r;
            newPos = pos + newAccel * dt;
            float s = newPos - CalculateSpring(newPos, min, max, SpringStiffness, dt);
            newPos = newPos - s;
            // Once slow enough, the axis snaps to zero or to min when within AccelEpsilon of them,
            // or stops when the spring correction is negligible, which holds anywhere inside the
            // bounds since s is then zero.
            if (Math.Abs(newAccel) < AccelEpsilon)
            {
                if (Math.Abs(newPos) < AccelEpsilon)
                {
                    newPos = 0;
                    newAccel = 0;
                    return false;
                }

                if (Math.Abs(min - newPos) < AccelEpsilon)
                {
                    newPos = min;
                    newAccel = 0;
                    return false;
                }

                if (Math.Abs(s) < AccelEpsilon)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns 1 inside [min, max] or when moving back toward them; past an edge and moving
        /// outward it falls linearly with the overshoot, so 50 past max with resistance 200 gives
        /// 0.75, and 200 or more gives 0.
        /// </summary>
        protected static float CalculateResistance(float v, float direction, float min, float max, float resistance)
        {
            float w;
            if (v > max && direction > 0)
            {
                w = v - max;
            }
            else if (v < min && direction < 0)
            {
                w = min - v;
            }
            else
            {
                return 1;
            }

            if (resistance > w)
            {
                return (resistance - w) / resistance;
            }
            return 0;
        }

        protected static float Spring(float v, float t, float stiffness, float dt)
        {
            var d = t - v;
            var s = d * dt * stiffness;
            v += s;
            return v;
        }

        /// <summary>
        /// With min and max both zero, as Calculate uses for the velocity, any nonzero value is
        /// pulled toward zero.
        /// </summary>
        protected static float CalculateSpring(float v, float min, float max, float stiffness, float dt)
        {
            if (v > max)
            {
                return Spring(v, max, stiffness, dt);
            }
            if (v < min)
            {
                return Spring(v, min, stiffness, dt);
            }
            return v;
        }
    }
}
