/*
 * Drives one scene object's angle through four phases picked from elapsed time: acceleration,
 * steady rotation, eased braking onto a target angle, and stop. Each frame Update picks the phase,
 * and the CurrentPhase setter runs the callback and blur switch for that phase only when the phase
 * actually changes. GetNewValue then computes the angle for the phase and SetValue writes it to
 * the model. Entering Braking fixes the target and the start of the braking curve. Entering Stop
 * calls End, which snaps the object to the target, reduces the angle modulo 360 and finishes the
 * action.
 */
using System;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Scene;
using static Evtero.Utils.Tweeners;
using Evtero.Actions.Interval;
using Evtero.Graphics.Effects;
using Evtero.Scene.V2;

namespace Evtero.Ext.Actions
{
    /// <summary>
    /// Этотт класс объдиняет старт, разгон, вращение, заторможенность и останов одного объекта. 
    /// Объект может вращаться как по так и против часовой стрелки
    /// </summary>
	class RotateWheelAction : AbstractIntervalAction
	{
	    private RotationPhase CurrentPhase
	    {
	        get { return _currentPhase; }
	        set
	        {
                // Returning on an unchanged phase makes callbacks and effect swaps run once per
                // transition, not once per frame.
                if (_currentPhase == value)
                    return;
	            _currentPhase = value;
	            switch (_currentPhase)
	            {
	                case RotationPhase.Acceleration:
	                    if (_onStartAccelerating != null) _onStartAccelerating(_objToRotate);
	                    break;
                    case RotationPhase.Rotation:
                        if (_onFullyAccelerated != null) _onFullyAccelerated(_objToRotate);
               	        if (_useBlur)
	                    {
	                        // The effect in use is kept so that Braking or Stop can put it back in
	                        // place of the blur.
	                        _savedEffect = _objToRotate.RenderStates.Effect;
                            _objToRotate.RenderStates.Effect = new Blur(_objToRotate.Game.RenderSupport);
                        }
	                    break;
                    case RotationPhase.Braking:
	                    if (_onStartBraking != null)
	                        _onStartBraking(_objToRotate);
            //        	возможно, начали вращение не с начала координат, нужно довести до первого угла, который делится на 360
                        var angleDelta = Get360BasedAngle(_objToRotate.Model.Angle);
				        var rotationSignedPos = _endValue > 0;
				        // Gives the target the sign of the rotation direction and adds two full
				        // turns. For example, endAngle 90 becomes 810 when turning forward and
				        // -810 when turning backward, and endAngle -90 becomes the same two
				        // values.
				        if (_isDecrementing && !rotationSignedPos) 
	                        _endValue -= 720;
                        else    if (_isDecrementing && rotationSignedPos)
                            _endValue = -_endValue - 720;
                        else    if (!_isDecrementing && !rotationSignedPos) 
                            _endValue = -_endValue + 720;
                        else    if (!_isDecrementing && rotationSignedPos) 
                            _endValue += 720;
                        // Braking keeps its own time accumulator and eases from the current raw
                        // angle by _brakeDelta. At angle 1000, angleDelta is 280, the target is
                        // 810 and the delta is 530, so braking ends at 1530, which is 90 modulo
                        // 360.
                        _brakingAccum = 0;
                        _brakeStartAngle = _objToRotate.Model.Angle;
                        _brakeDelta = _endValue - angleDelta;
                        if (_useBlur)
                            _objToRotate.RenderStates.Effect = _savedEffect;
	                    break;
                    case RotationPhase.Stop:
	                    if (_onFullyStopped != null) 
                            _onFullyStopped(_objToRotate);
	                    if (_useBlur) 
                            _objToRotate.RenderStates.Effect = _savedEffect;
                        // End sets CurrentPhase to Stop again, but _currentPhase is already Stop
                        // at this point, so the setter returns at once and does not recurse.
                        End();
                        break;
                    default :   throw new ArgumentOutOfRangeException();
	            }

	                }
	    }

	    /// <summary>
	    /// Holds the raw endAngle until Braking is entered, then the signed target with two extra
	    /// turns; End snaps to it.
	    /// </summary>
	    private float _endValue;
		private float _brakeDelta;
		private float _brakingAccum;
		private float _brakeStartAngle;
		/// <summary>
		/// Set by End so that Finished reports true whatever the elapsed time.
		/// </summary>
		private bool _isRotationDone;
	    private Effect _savedEffect;

        private readonly bool _useBlur;
        private readonly SceneObject _objToRotate;
        private readonly Action<SceneObject> _onStartAccelerating;
		private readonly Action<SceneObject> _onFullyAccelerated;
		private readonly Action<SceneObject> _onStartBraking;
		private readonly Action<SceneObject> _onFullyStopped;
		private readonly bool _isDecrementing;
		private readonly float _accelerationTime;
		private readonly float _brakingTime;
		private readonly float _fullRotationTime;
	    private readonly float _fullBrakingTime;
		private readonly float _rotationSpeed;
		private RotationPhase _currentPhase;

	    private enum RotationPhase
	    {
            Acceleration,
            Rotation,
            Braking,
            Stop
	    }

	    /// <summary>
		/// Создает экземпляр класса RotateWheelAction
		/// </summary>
		/// <param name="accelerationTime">Время разгона, 0 - пропускает разгон</param>
		/// <param name="rotationTime">Время вращения, 0 - пропускает вращение</param>
		/// <param name="brakingTime">Время заторможенности, 0 - пропускает заторможенность</param>
		/// <param name="rotationSpeed">Конечная скорость</param>
		/// <param name="endAngle">Конечный угол</param>
		/// <param name="useBlur">Использовать эффект размытия</param>
		/// <param name="onStartAccelerating">Начинается разгон</param>
		/// <param name="onFullyAccelerated">Закончен разгон, начинается вращение</param>
		/// <param name="onStartBraking">Начинается заторможенность (торможение относительно постоянной скорости)</param>
		/// <param name="onFullyStopped">Объект остановлен</param>
		public RotateWheelAction(SceneObject objToRotate, float accelerationTime, float rotationTime, float brakingTime,
			float rotationSpeed, float endAngle, bool useBlur = false,
			Action<SceneObject> onStartAccelerating = null, 
			Action<SceneObject> onFullyAccelerated = null, 
			Action<SceneObject> onStartBraking = null, 
			Action<SceneObject> onFullyStopped = null)
		{
		    // Because the action starts in Stop, the first Update that picks another phase counts
		    // as a change and fires that phase's callback.
		    _currentPhase = RotationPhase.Stop;
            _objToRotate = objToRotate;
			// Times at or below 1e-05 count as zero, so that phase is never entered and its
			// division in GetNewValue never runs.
			_accelerationTime = accelerationTime > 1e-05f ? accelerationTime : 0;
			_brakingTime = brakingTime > 1e-05f ? brakingTime : 0;
			// The phase bounds add up: acceleration 500, rotation 2000 and braking 1000 give
			// Acceleration up to 500, Rotation up to 2500, Braking up to 3500, then Stop.
			_fullRotationTime = _accelerationTime + rotationTime;
		    _fullBrakingTime = _fullRotationTime + _brakingTime;
            _endValue = endAngle;
		    _useBlur = useBlur;

			_onStartAccelerating = onStartAccelerating;
			_onFullyAccelerated = onFullyAccelerated;
			_onStartBraking = onStartBraking;
			_onFullyStopped = onFullyStopped;
			_rotationSpeed = rotationSpeed;
			// The sign of the speed sets the direction, and later the sign of the braking target.
			_isDecrementing = _rotationSpeed < 0;

            // DurationInMilliseconds uses the raw times, not the clamped ones.
            DurationInMilliseconds = accelerationTime + brakingTime + rotationTime;
        }

		protected override bool Update(float elapsedtime, float lastupdatetime)
		{
			// Each bound is inclusive, and the phase is chosen again from the total elapsed time
			// on every frame.
			if (_accelerationTime > 1e-05f && elapsedtime <= _accelerationTime)
			    CurrentPhase = RotationPhase.Acceleration;
			else if (elapsedtime <= _fullRotationTime)
			    CurrentPhase = RotationPhase.Rotation;
			else if (_brakingTime > 1e-05f && elapsedtime <= _fullBrakingTime)
			    CurrentPhase = RotationPhase.Braking;
			else 
                CurrentPhase = RotationPhase.Stop;

            // The phase is set before the angle is computed, so on the Stop frame End has already
            // run and the Stop branch just writes back the reduced angle.
            SetValue(GetNewValue(elapsedtime, lastupdatetime));
            // Reaching Stop has ended the action through End, which raised Done already.
            return !IsDone && Finished();
		}

		private float GetNewValue(float elapsedtime, float lastupdatetime)
		{
		    float delta;
		    switch (CurrentPhase)
		    {
		        case RotationPhase.Acceleration:
		            // The speed grows with a quadratic ease-in of the acceleration fraction, and
		            // the angle moves by that speed times this frame's time.
		            delta = _rotationSpeed * Quad.EaseInOnUnitInterval(elapsedtime / _accelerationTime);
                    return _objToRotate.Model.Angle + delta * lastupdatetime;
		        case RotationPhase.Rotation:
                    return  _objToRotate.Model.Angle + _rotationSpeed * lastupdatetime;
		        case RotationPhase.Braking:
		            // Braking progress comes from summed frame times since entering Braking, not
		            // from elapsedtime, and is eased with a cubic ease-out so the wheel slows as
		            // it nears the target.
		            _brakingAccum += lastupdatetime;
                    var result = _brakingAccum / _brakingTime;
                    var prog = Cubic.EaseOut(result, 0, 1);
                    return _brakeStartAngle + _brakeDelta * prog;
		        case RotationPhase.Stop:
		            return _objToRotate.Model.Angle;
		        default:
                    throw new ArgumentOutOfRangeException();
		    }
		}

		public override void End()
		{
			// Snaps to the target before reducing it, so a target of -810 leaves the model at -90.
			SetValue(_endValue);
			_isRotationDone = true;
		    CurrentPhase = RotationPhase.Stop;
			_objToRotate.Model.Angle = Get360BasedAngle(_objToRotate.Model.Angle);
			base.End();
		}

		private static float Get360BasedAngle(float angle)
		{
			// C# % keeps the sign of the dividend: 1530 gives 90 and -450 gives -90.
			return angle % 360;
		}

		private void SetValue(float value)
		{
			_objToRotate.Model.Angle = value;
		}

		private bool Finished()
		{
			// && binds tighter than ||, so this is true when a non-negative duration has fully
			// elapsed, or once End has run.
			return DurationInMilliseconds >= 0 && ElapsedTime >= DurationInMilliseconds || _isRotationDone;
		}
	}
}
