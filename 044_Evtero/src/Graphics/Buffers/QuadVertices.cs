/*
 * Creates a static vertex buffer with the four corners of the unit square, each with texture
 * coordinates equal to its position, and uploads the same array again when the context becomes
 * ready. With the vertex order (0,1), (0,0), (1,0), (1,1), the (0,1,2) and (0,2,3) triangles
 * produced by QuadIndicesGenerator cover the whole square.
 */
using System;

namespace Evtero.Graphics.Buffers
{
    public class QuadVertices : GraphicsObject
    {
        private readonly VertexPosition2DTexture[] _vertices;
        public readonly VertexBufferView VertexBuffer;

        public unsafe QuadVertices(IGraphicsDevice device)
            : base(device)
        {
            _vertices = new VertexPosition2DTexture[4];
            _vertices[0].Position = new Vector2D(0, 1);
            _vertices[0].TextureCoordinates = new Vector2D(0, 1);
            _vertices[1].Position = new Vector2D(0, 0);
            _vertices[1].TextureCoordinates = new Vector2D(0, 0);
            _vertices[2].Position = new Vector2D(1, 0);
            _vertices[2].TextureCoordinates = new Vector2D(1, 0);
            _vertices[3].Position = new Vector2D(1, 1);
            _vertices[3].TextureCoordinates = new Vector2D(1, 1);

            fixed (VertexPosition2DTexture* pointer = _vertices)
            {
                // The stride is sizeof(VertexPosition2DTexture), the byte size of one element of
                // the pinned array.
                VertexBuffer = device.CreateVertexBuffer(sizeof(VertexPosition2DTexture),
                    _vertices.Length, BufferUsage.Static,
                    new IntPtr(pointer));
            }
        }

        private unsafe void Init()
        {
            fixed (VertexPosition2DTexture* pointer = _vertices)
            {
                ((IDeviceContext)GraphicsDevice.ImmediateContext).SetData(VertexBuffer.DataBuffer, _vertices.Length * VertexBuffer.Stride, new IntPtr(pointer));
            }
        }
        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
            // Marks the data buffer ready first, then Init uploads the kept _vertices array again.
            VertexBuffer.DataBuffer.ContextReady();
            Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                VertexBuffer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
