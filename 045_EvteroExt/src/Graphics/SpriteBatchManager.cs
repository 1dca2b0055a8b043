using System;
using Evtero.Graphics.Batching;
using Evtero.Graphics.States;

namespace Evtero.Graphics
{
    /// <summary>
    /// The drawing calls a scene object gets in its DrawSelf: the batch states of a render
    /// context, and textured quads and vertex lists through its quad and mesh batches.
    /// </summary>
    public class SpriteBatchManager
    {
        private readonly RenderContext _renderContext;
        private ushort[] _indices = Array.Empty<ushort>();

        public SpriteBatchManager(RenderContext renderContext)
        {
            _renderContext = renderContext;
        }

        public RenderContext RenderContext => _renderContext;

        public BatchStates PeekStates() => _renderContext.BatchStateManager.PeekStates();

        public void PushStates(BatchStates states) => _renderContext.BatchStateManager.PushStates(states);

        public void PushStates(BlendState blendState) => _renderContext.BatchStateManager.PushStates(blendState);

        public BatchStates PopStates() => _renderContext.BatchStateManager.PopStates();

        /// <summary>
        /// The source part of the texture (all of it for an empty source) stretched over
        /// destination; a null texture draws the colour alone.
        /// </summary>
        public void Draw(Texture2D texture, RectangleF destination, Rectangle source, Color color)
        {
            float u1 = 0f, v1 = 0f, u2 = 1f, v2 = 1f;
            if (texture != null && !Rectangle.IsValueEmpty(in source))
            {
                u1 = source.X * texture.InverseWidth;
                v1 = source.Y * texture.InverseHeight;
                u2 = (source.X + source.Width) * texture.InverseWidth;
                v2 = (source.Y + source.Height) * texture.InverseHeight;
            }
            var origin = Vector2D.Zero;
            var transform = Matrix2D.Identity;
            IQuadBatch quadBatch = _renderContext.QuadBatch;
            quadBatch.BeginBatch(texture, 1);
            quadBatch.AddQuad(ref destination, u1, v1, u2, v2, ref origin, ref transform, ref color);
        }

        /// <summary>
        /// The first count vertices as a list of triangles, placed at position.
        /// </summary>
        public void Draw(Texture2D texture, Vector2D position, VertexPosition2DColorTexture[] vertices, int count,
            Vector2D origin, Matrix2D transform, Color color)
        {
            IMeshBatch meshBatch = _renderContext.MeshBatch;
            meshBatch.BeginBatch(PrimitiveType.TriangleList, texture, count, count);
            meshBatch.AddMesh(Sequence(count), Take(vertices, count), ref position, ref origin, ref transform, ref color);
        }

        /// <summary>
        /// The first count vertices in order, as primitives of the given type.
        /// </summary>
        public void DrawNonIndexed(PrimitiveType primitiveType, Texture2D texture, VertexPosition2DTexture[] vertices, int count)
        {
            var position = Vector2D.Zero;
            var origin = Vector2D.Zero;
            var transform = Matrix2D.Identity;
            var color = Color.White;
            IMeshBatch meshBatch = _renderContext.MeshBatch;
            meshBatch.BeginBatch(primitiveType, texture, count, count);
            meshBatch.AddMesh(Sequence(count), Take(vertices, count), ref position, ref origin, ref transform, ref color);
        }

        private ushort[] Sequence(int count)
        {
            if (_indices.Length != count)
            {
                _indices = new ushort[count];
                for (int i = 0; i < count; i++)
                    _indices[i] = (ushort)i;
            }
            return _indices;
        }

        private static T[] Take<T>(T[] vertices, int count)
        {
            if (vertices.Length == count)
                return vertices;
            var part = new T[count];
            Array.Copy(vertices, part, count);
            return part;
        }
    }
}
