/*
 * Rotates a scene object by a relative angle over a duration. Begin reads the object's current
 * angle, so the turn starts from the angle the object has when the action begins, not when it was
 * created.
 */
using System.Collections.Generic;
using Evtero.Scene.V2;

namespace Evtero.Ext.Actions
{
    public class RotateObjectByAngleAction : AnimatePropertyAction<float>
    {
        private readonly SceneObject _sceneObject;

        public RotateObjectByAngleAction(SceneObject sceneObject, float angle, int duration)
        {
            _sceneObject = sceneObject;
            Delta = angle;
            DurationInMilliseconds = duration;
        }

        public override void Begin()
        {
            StartValue = _sceneObject.TransformModel.Angle;
            EndValue = StartValue + Delta;
            IsDecrementing = Delta < 0;
            base.Begin();
        }

        protected override float GetNewValue(float elapsedtime)
        {
            // For example, with start 30, Delta 90, duration 600 and elapsed 200, this gives 30 +
            // 90 × 200 / 600 = 60.
            return StartValue + Delta * elapsedtime / DurationInMilliseconds;
        }

        protected override int Compare(float v1, float v2)
        {
            return Comparer<float>.Default.Compare(v1, v2);
        }

        protected override void SetValue(float value)
        {
            _sceneObject.TransformModel.Angle = value;
        }
    }
}
