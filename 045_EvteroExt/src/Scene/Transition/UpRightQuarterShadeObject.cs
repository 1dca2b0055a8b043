/*
 * Covers the part of the shade beside the arc that runs from right of the circle centre to above
 * it. A four-vertex start passes through the far corner, the top-right corner and the origin, and
 * three-vertex pieces join each arc segment to the far corner.
 */
using Evtero.Content;
using Evtero.Graphics;
using System;
using System.Collections.Generic;

namespace Evtero.Ext.Scene.Transition
{
    internal class UpRightQuarterShadeObject : AbstractQuarterShadeObject
    {
        public UpRightQuarterShadeObject(Game game, IContentManager manager, Vector2D origin, Size shadeSize, float initCircleRadius, float angleStepDeg, Vector2D circlePosition)
            : base(game, manager, origin, shadeSize, initCircleRadius, angleStepDeg, circlePosition)
        {
        }

        protected override IEnumerable<Vector2D> GetCirclePoints(Vector2D circleCenter, float radius, float angleStepRad)
        {
            const float START_ANGLE = (float)(0);
            const float END_ANGLE = (float)(Math.PI / 2);

            var centerX = circleCenter.X;
            var centerY = circleCenter.Y;
            // Sweeps 0 to π/2, so centre (400,300) with radius 100 runs from (500,300) to
            // (400,200).
            for (var angle = START_ANGLE; angle <= END_ANGLE; angle += angleStepRad)
                yield return GetCirclePoint(centerX, centerY, radius, angle);
        }

        /// <summary>
        /// Lists the previous point before the current one, the reverse of the other quarters, and
        /// then joins both to maxCoords.
        /// </summary>
        protected override IEnumerable<VertexPosition2DColorTexture> GetIntermediatePointVertices(Vector2D origin, Vector2D maxCoords, Vector2D thisPoint, Vector2D prevPoint)
        {
            yield return GetVertexForPoint(prevPoint);
            yield return GetVertexForPoint(thisPoint);
            yield return GetVertexForPoint(maxCoords);
        }

        /// <summary>
        /// For origin (0,0), far corner (800,600) and first point (500,300), this gives (500,300),
        /// (800,600), (800,0) and (0,0).
        /// </summary>
        protected override IEnumerable<VertexPosition2DColorTexture> GetFirstPointVertices(Vector2D origin, Vector2D maxCoords, Vector2D point)
        {
            yield return GetVertexForPoint(point);
            yield return GetVertexForPoint(maxCoords);
            yield return GetVertexForPoint(new Vector2D(maxCoords.X, origin.Y));
            yield return GetVertexForPoint(origin);
        }
    }
}
