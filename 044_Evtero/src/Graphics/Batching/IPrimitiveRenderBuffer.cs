/*
 * A render buffer for primitives: PrepareBuffer takes a primitive type, texture and counts, and
 * AllocBuffer returns a PrimitiveBuffer holding index and vertex pointers and a base vertex.
 */
using System;

namespace Evtero.Graphics.Batching
{
    public struct PrimitiveBuffer
    {
        public int BaseVertex;

        public IntPtr Indices;

        public IntPtr Vertices;
    }

    public interface IPrimitiveRenderBuffer : IRenderBuffer
    {
        PrimitiveType PrimitiveType
        {
            get;
        }

        void PrepareBuffer(
            PrimitiveType primitiveType,
            Texture2D texture,
            int indicesCount,
            int verticesCount);

        PrimitiveBuffer AllocBuffer(int indicesCount, int verticesCount);
    }
}
