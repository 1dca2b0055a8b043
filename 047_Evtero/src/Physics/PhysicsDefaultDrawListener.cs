/*
 * Debug-draw listener that turns the physics world's shape and joint draw calls into meshes added
 * to a mesh batch. Begin must run before any draw call, because it takes the batch from the render
 * context and starts it. Every call applies the public Matrix and Position, which the caller sets
 * beforehand. Mesh objects are cached and overwritten on each call rather than allocated, and
 * closed polylines are kept per vertex count.
 */
namespace Evtero.Physics
{
    using System.Collections.Generic;

    using Evtero.Graphics;
    using Evtero.Graphics.Primitives;
    using Evtero.Graphics.Batching;
    using Evtero.Physics.Common;

    public class PhysicsDefaultDrawListener : DrawListener
    {
        /// <summary>
        /// One circle mesh serves both DrawCircle and DrawSolidCircle; its radius is reset on each
        /// call.
        /// </summary>
        readonly EmptyCircle _emptyCircle = new EmptyCircle(20f, 16);
        readonly FilledRectangle _filledRectangle = new FilledRectangle(1, 1);
        /// <summary>
        /// Two-vertex line reused for segments and for the axis line of solid circles; both
        /// vertices are overwritten each call.
        /// </summary>
        readonly Line _segment = new Line(2, false);
        /// <summary>
        /// Closed polylines keyed by vertex count, so each distinct count allocates only once.
        /// </summary>
        readonly Dictionary<int, Line> _polylines = new Dictionary<int, Line>();

        IMeshBatch _meshBatch;
        /// <summary>
        /// Kept as a field so it can be passed by ref to AddMesh.
        /// </summary>
        Vector2D Zero = Vector2D.Zero;

        public Matrix2D Matrix;
        public Vector2D Position;

        public PhysicsDefaultDrawListener()
        {
            // Only shapes and joints are requested from the physics world.
            DrawFlags = (uint)DrawType.Shape | (uint)DrawType.Joint;
            Matrix = Matrix2D.Identity;
        }

        public void Begin(RenderContext renderContext)
        {
            _meshBatch = renderContext.MeshBatch;
            _meshBatch.Begin();
        }

        public override void DrawCircle(ref Vector2D center, float radius, ref ColorF color)
        {
            // The offset is the center minus the radius on both axes, e.g. center (5,5) and radius
            // 2 give (3,3), then transformed by Matrix and shifted by Position.
            Vector2D v = new Vector2D(center.X- radius, center.Y- radius);
            Vector2D p = Matrix2D.Multiply(Matrix, v) + Position;
                      
            var mesh = _emptyCircle;
            
            mesh.SetRadius(radius);
        
            _meshBatch.PrepareNextBatch(mesh.PrimitiveType, null, mesh.IndicesCount, mesh.VerticesCount);
            Color clr = new Color(color.R, color.G, color.B, color.A);
            _meshBatch.AddMesh(mesh.Indices, mesh.Vertices, ref p, ref Zero, ref Matrix, ref clr);
        }

        public override void DrawPoint(ref Vector2D p, float size, ref ColorF color)
        {
            Vector2D axisScale;
            // The half-extent S is size multiplied per axis by the value ExtractInvScale derives
            // from Matrix; the rectangle starts at p - S and spans 2S, so it is centered on p.
            Matrix2D.ExtractInvScale(ref Matrix, out axisScale);
            Vector2D S;
            Vector2D.Multiply(ref axisScale, size, out S);

            Vector2D p1 = new Vector2D(p.X, p.Y) - S;
            Vector2D p2 = Matrix2D.Multiply(Matrix, p1) + Position;

            var mesh = _filledRectangle;
            mesh.SetSize(2f * S.X, 2f * S.Y);
            _meshBatch.PrepareNextBatch(mesh.PrimitiveType, null, mesh.IndicesCount, mesh.VerticesCount);
            Color clr = new Color(color.R, color.G, color.B, color.A);
            _meshBatch.AddMesh(mesh.Indices, mesh.Vertices, ref p2, ref Zero, ref Matrix, ref clr);
        }

        public override void DrawPolygon(Vector2D[] vertices, int vertexCount, ref ColorF color)
        {
            // Outline and solid polygons are drawn identically, as a closed polyline.
            DrawSolidPolygon(vertices, vertexCount, ref color);
        }

        public override void DrawSegment(ref Vector2D p1, ref Vector2D p2, ref ColorF color)
        {
            var mesh = _segment;

            // Endpoints stay in physics coordinates; Position and Matrix are applied by AddMesh
            // instead of here.
            mesh.Vertices[0] = p1;
            mesh.Vertices[1] = p2;

            _meshBatch.PrepareNextBatch(mesh.PrimitiveType, null, mesh.IndicesCount, mesh.VerticesCount);

            Color clr = new Color(color.R, color.G, color.B, color.A);
            _meshBatch.AddMesh(mesh.Indices, mesh.Vertices, ref Position, ref Zero, ref Matrix, ref clr);
        }

        public override void DrawSolidCircle(ref Vector2D center, float radius, ref Vector2D axis, ref ColorF color)
        {
            Vector2D v = new Vector2D(center.X - radius, center.Y - radius);
            Vector2D p = Matrix2D.Multiply(Matrix, v) + Position;

            var circleMesh = _emptyCircle;
            circleMesh.SetRadius(radius);
            _meshBatch.PrepareNextBatch(circleMesh.PrimitiveType, null, circleMesh.IndicesCount, circleMesh.VerticesCount);
            Color clr = new Color(color.R, color.G, color.B, color.A);
            _meshBatch.AddMesh(circleMesh.Indices, circleMesh.Vertices, ref p, ref Zero, ref Matrix, ref clr);

            var mesh = _segment;

            // The axis line runs from the center to center + axis * radius, e.g. center (0,0),
            // axis (1,0) and radius 2 end at (2,0).
            mesh.Vertices[0] = center;
            mesh.Vertices[1].X = center.X + axis.X * radius;
            mesh.Vertices[1].Y = center.Y + axis.Y * radius;

            _meshBatch.PrepareNextBatch(mesh.PrimitiveType, null, mesh.IndicesCount, mesh.VerticesCount);
            Color clr2 = new Color(color.R, color.G, color.B, color.A);
            _meshBatch.AddMesh(mesh.Indices, mesh.Vertices, ref Position, ref Zero, ref Matrix, ref clr2);
        }

        public override void DrawSolidPolygon(Vector2D[] vertices, int vertexCount, ref ColorF color)
        {
            Line mesh;
            if(!_polylines.TryGetValue(vertexCount, out mesh))
            {
                mesh = new Line(vertexCount, true);
                _polylines[vertexCount] = mesh;
            }

            // Only the first vertexCount entries are copied, so the array must hold at least that
            // many.
            for ( int i = 0; i < vertexCount; i++ )
            {
                mesh.Vertices[i] = vertices[i];
            }

            _meshBatch.PrepareNextBatch(mesh.PrimitiveType, null, mesh.IndicesCount, mesh.VerticesCount);

            Color clr = new Color(color.R, color.G, color.B, color.A);
            _meshBatch.AddMesh(mesh.Indices, mesh.Vertices, ref Position, ref Zero, ref Matrix, ref clr);
        }

        public override void DrawTransform(ref Transform2D xf)
        {
        }
    }
}
