/*
 * Covers the part of the shade beside the arc that runs from below the circle centre to its right.
 * A four-vertex start runs along the left and bottom edges, and three-vertex pieces join each arc
 * segment to the far corner.
 */
using Evtero.Content;
using Evtero.Graphics;
using System;
using System.Collections.Generic;

namespace Evtero.Ext.Scene.Transition
{
    internal class DownRightQuarterShadeObject : AbstractQuarterShadeObject
    {
        public DownRightQuarterShadeObject(Game game, IContentManager manager, Vector2D origin, Size shadeSize, float initCircleRadius, float angleStepDeg, Vector2D circlePosition)
            : base(game, manager, origin, shadeSize, initCircleRadius, angleStepDeg, circlePosition)
        {
        }

        protected override IEnumerable<Vector2D> GetCirclePoints(Vector2D circleCenter, float radius, float angleStepRad)
        {
            const float START_ANGLE = (float)((3 * Math.PI) / 2);
            const float END_ANGLE = (float)(2 * Math.PI);

            var centerX = circleCenter.X;
            var centerY = circleCenter.Y;
            // Sweeps 3π/2 to 2π, so centre (400,300) with radius 100 runs from (400,400) to
            // (500,300). The end angle is included only when the float steps reach it without
            // passing it.
            for (var angle = START_ANGLE; angle <= END_ANGLE; angle += angleStepRad)
                yield return GetCirclePoint(centerX, centerY, radius, angle);
        }

        /// <summary>
        /// Each neighbouring pair of arc points is joined to maxCoords, which is (800,600) in the
        /// origin (0,0), size 800×600 example.
        /// </summary>
        protected override IEnumerable<VertexPosition2DColorTexture> GetIntermediatePointVertices(Vector2D origin, Vector2D maxCoords, Vector2D thisPoint, Vector2D prevPoint)
        {
            yield return GetVertexForPoint(thisPoint);
            yield return GetVertexForPoint(prevPoint);
            yield return GetVertexForPoint(new Vector2D(maxCoords.X, maxCoords.Y));
        }

        /// <summary>
        /// For origin (0,0), far corner (800,600) and first point (400,400), this gives (0,400),
        /// (0,600), (800,600) and (400,400).
        /// </summary>
        protected override IEnumerable<VertexPosition2DColorTexture> GetFirstPointVertices(Vector2D origin, Vector2D maxCoords, Vector2D point)
        {
            yield return GetVertexForPoint(new Vector2D(origin.X, point.Y));
            yield return GetVertexForPoint(new Vector2D(origin.X, maxCoords.Y));
            yield return GetVertexForPoint(new Vector2D(maxCoords.X, maxCoords.Y));
            yield return GetVertexForPoint(point);
        }
    }
}
