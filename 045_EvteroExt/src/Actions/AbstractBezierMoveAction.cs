/*
 * Moves an object along a Bézier curve given by control points; subclasses compute the position
 * for each elapsed time. Begin sets start and end to the first and last points and places the
 * object on the first point. Each value is written to Model.Position.
 */
using Evtero.Scene.V2;
namespace Evtero.Ext.Actions
{
    using System;
    using System.Linq;
    using Evtero.Actions;
    using Evtero.Scene;

    public abstract class AbstractBezierMoveAction : AnimatePropertyAction<Vector2D>
    {
        private readonly SceneObject _objToMove;

        protected readonly Vector2D[] Points;

        protected AbstractBezierMoveAction(SceneObject objToMove, float duration, params Vector2D[] points)
        {
            _objToMove = objToMove;
            DurationInMilliseconds = duration;
            Points = points;
        }

        public override void Begin()
        {
            // First and Last throw on an empty array, so at least one point is required.
            StartValue = Points.First();
            EndValue = Points.Last();
            SetValue(StartValue);
            base.Begin();
        }

        protected override void SetValue(Vector2D value)
        {
            _objToMove.Model.Position = value;
        }

        /// <summary>
        /// Returns -1 for any unequal pair, and IsDecrementing is left false, so the base Update
        /// always writes the computed point and finishes on elapsed time rather than on reaching
        /// the end point.
        /// </summary>
        protected override int Compare(Vector2D v1, Vector2D v2)
        {
            if (!v1.Equals(v2))
            {
                return -1;
            }

            return 0;
        }
    }
}
