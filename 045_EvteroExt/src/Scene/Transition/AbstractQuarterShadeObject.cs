/*
 * Draws one quarter of a black shade that surrounds a circle, as a single vertex batch. Each draw
 * rebuilds the geometry from the current radius. A subclass supplies the arc points for its angle
 * range. CalculateVertices turns the first point into four vertices and each later point, with the
 * one before it, into three. DrawSelf hands the list to a sprite batch along with a one-pixel
 * black texture. CircleRadius is the only state that changes, so setting it reshapes the next
 * frame.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V2;

namespace Evtero.Ext.Scene.Transition
{
    internal abstract class AbstractQuarterShadeObject : SceneObject
    {
        /// <summary>
        /// Angle increment for the arc sweep, in radians; it must be positive or the subclasses'
        /// sweep loops never end.
        /// </summary>
        private readonly float _angleStepRad;
        private readonly Vector2D _center;
        private readonly Vector2D _origin;
        private readonly Vector2D _maxCoords;
        private readonly Texture2D _texture;

        /// <summary>
        /// Set from outside and read only inside DrawSelf, so a new value takes effect on the next
        /// draw.
        /// </summary>
        public float CircleRadius { private get; set; }

        private readonly Color _solidBlack = new Color((byte)0, (byte)0, (byte)0);

        protected AbstractQuarterShadeObject(Game game, IContentManager manager, Vector2D origin, Size shadeSize, float initCircleRadius, float angleStepRad, Vector2D circlePosition)
            : base(game, manager)
        {
            _origin = origin;
            _angleStepRad = angleStepRad;
            CircleRadius = initCircleRadius;
            var shadeBounds = new RectangleF(origin.X, origin.Y, shadeSize.Width, shadeSize.Height);
            // Far corner of the shade rectangle: origin (0,0) with size 800×600 gives (800,600).
            _maxCoords = new Vector2D(shadeBounds.X + shadeBounds.Width, shadeBounds.Y + shadeBounds.Height);
            _center = circlePosition;
            // A 1×1 solid black texture is fetched once here and reused on every draw.
            _texture = RenderSupport.TextureManager.GetResource(new TextureDescription()
            {
                Color = _solidBlack,
                Size = new Size(1, 1)
            });
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            var manager = new SpriteBatchManager(renderContext);
            // Points are recomputed every draw because CircleRadius may have changed since the
            // last one.
            var circlePoints = GetCirclePoints(_center, CircleRadius, _angleStepRad);
            // The vertices are gathered into one list, so the count passed below matches the
            // array.
            var vertices = CalculateVertices(_origin, _maxCoords, circlePoints).ToList();
            manager.Draw(_texture, Model.WorldPosition, vertices.ToArray(), vertices.Count, _origin, Matrix2D.Identity, _solidBlack);
        }

        /// <summary>
        /// Subclasses yield arc points in order, and CalculateVertices joins each point to the one
        /// before it.
        /// </summary>
        protected abstract IEnumerable<Vector2D> GetCirclePoints(Vector2D circleCenter, float radius, float angleStepRad);
        /// <summary>
        /// Converts an angle on the circle to a point, subtracting the sine so that growing angles
        /// move toward smaller Y. With centre (400,300) and radius 100, angle 0 gives (500,300),
        /// π/2 gives (400,200), π gives (300,300) and 3π/2 gives (400,400).
        /// </summary>
        protected static Vector2D GetCirclePoint(float centerX, float centerY,
            float radius, float angle)
        {
            var x = (float)(centerX + (radius * Math.Cos(angle)));
            var y = (float)(centerY - (radius * Math.Sin(angle)));
            return new Vector2D(x, y);
        }

        /// <summary>
        /// With n arc points this yields 4 + 3(n − 1) vertices. The first point builds the
        /// subclass's four-vertex start shape, and each later point builds three vertices with its
        /// predecessor. No points give an empty list.
        /// </summary>
        private IEnumerable<VertexPosition2DColorTexture> CalculateVertices(Vector2D origin, Vector2D maxCoords, IEnumerable<Vector2D> points)
        {
            var pointsArr = points.ToArray();
            var pointsCount = pointsArr.Length;
            var verts = new List<VertexPosition2DColorTexture>();
            for (var i = 0; i < pointsCount; i++)
            {
                var point = pointsArr[i];
                if (i == 0)
                {
                    verts.AddRange(GetFirstPointVertices(origin, maxCoords, point));
                    continue;
                }
                if (i > 0)
                {
                    verts.AddRange(GetIntermediatePointVertices(origin, maxCoords, point, pointsArr[i - 1]));
                    continue;
                }
            }
            return verts;
        }


        protected abstract IEnumerable<VertexPosition2DColorTexture> GetIntermediatePointVertices(Vector2D origin, Vector2D maxCoords, Vector2D thisPoint, Vector2D prevPoint);

        protected abstract IEnumerable<VertexPosition2DColorTexture> GetFirstPointVertices(Vector2D origin, Vector2D maxCoords, Vector2D point);

        /// <summary>
        /// Passes the point as both vector arguments, and every vertex gets the same solid black.
        /// </summary>
        protected VertexPosition2DColorTexture GetVertexForPoint(Vector2D point)
            => new VertexPosition2DColorTexture(point, point, _solidBlack);
    }
}
