/*
 * Builds the index list shared by quad drawing: each quad's four vertices become two triangles,
 * filled up to the largest count that fits 16-bit indices. QuadIndices fills the array once and
 * creates a static index buffer from it. It keeps the array so it can upload it again with SetData
 * when the context becomes ready.
 */
using System;

namespace Evtero.Graphics.Buffers
{
    public static class QuadIndicesGenerator
    {
        public static void Generate(ushort[] indices)
        {
            ushort firstIndex = 0;

            // Each pass writes six entries for vertices firstIndex to firstIndex+3 as triangles
            // (0,1,2) and (0,2,3); the second quad, for example, gets 4,5,6,4,6,7. A length that
            // is not a multiple of 6 leaves the trailing entries untouched, and firstIndex fits a
            // ushort only up to 16384 quads (98304 entries).
            for (int index = 0; index + 5 < indices.Length; firstIndex += 4)
            {
                indices[index++] = firstIndex;
                indices[index++] = (ushort)(firstIndex + 1);
                indices[index++] = (ushort)(firstIndex + 2);
                indices[index++] = firstIndex;
                indices[index++] = (ushort)(firstIndex + 2);
                indices[index++] = (ushort)(firstIndex + 3);
            }
        }
    }

    public sealed class QuadIndices : GraphicsObject
    {
        public const int MaxIndices = 65532; // 65536 / 6 * 6
        /// <summary>
        /// That is 10922 quads of 4 vertices; the highest index, 43687, fits in a ushort.
        /// </summary>
        public const int MaxVertices = 43688; // MaxIndices / 6 * 4

        public readonly ushort[] Indices;
        public readonly IndexBufferView IndexBuffer;

        public unsafe QuadIndices(IGraphicsDevice device)
            : base(device)
        {
            // 1) Генерация индексов
            Indices = new ushort[MaxIndices];
            // The indices must be filled on every API before the buffer is created from the
            // pointer below; DirectX 11 takes the data at creation.
            QuadIndicesGenerator.Generate(Indices);

            // 2) Создание буфера
            fixed (ushort* pointer = Indices)
            {
                IndexBuffer = device.CreateIndexBuffer(IndexSize.UnsignedShort, Indices.Length, BufferUsage.Static,
                    new IntPtr(pointer));
            }
        }

        /// <summary>
        /// Uploads the kept array, sized as Indices.Length times the buffer stride in bytes,
        /// through the immediate context.
        /// </summary>
        private unsafe void Init()
        {
            fixed (ushort* pointer = Indices)
            {
                ((IDeviceContext)GraphicsDevice.ImmediateContext).SetData(IndexBuffer.DataBuffer, Indices.Length * IndexBuffer.Stride, new IntPtr(pointer));
            }
            Dev.Log.Info("Create quad indices buffer with size {0}", Indices.Length);
        }
        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
            // The data buffer is marked ready before Init uploads into it.
            IndexBuffer.DataBuffer.ContextReady(); 
            Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IndexBuffer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
