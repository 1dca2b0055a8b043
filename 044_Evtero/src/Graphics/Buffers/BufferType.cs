using System;

namespace Evtero.Graphics.Buffers
{
    public enum BufferType
    {
        Index,

        Vertex,

        // The names the OpenGL code uses.
        IndexBuffer = Index,
        VertexBuffer = Vertex
    }
}
